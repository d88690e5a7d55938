/*
 * Provides the shared base for scene objects. OrderedInit captures the transform's starting
 * position, scale, rotation and hot spot. Rotation is tracked so that positions can be read and
 * written as if the item were unrotated. Visibility and disabled flags are recorded through
 * DataAccess.Instance.SceneValueSet. OrderedInit must run before any member that touches
 * cTransform, because that field is only assigned there. Rotation methods turn the transform
 * around a pivot and keep the resulting displacement in rotationShift, which Position,
 * LocalPosition and ResetToDefault remove or clear. Sorting layer and order are passed through to
 * the SortingOrderProvider required on the same object.
 */
using System;
using UnityEngine;
using ObleNia;
using ObleNia.Chapters;

namespace ObleNia.Scene.SceneItems
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SortingOrderProvider))]
    public abstract class SceneItemAbstract : MonoBehaviour, ISceneItem, IRequireSceneInstance, IComponentInitOrder, ISceneOrderHandler
    {
        /// <summary>
        /// Prefixes passed to SceneValueSet to key this item's stored flags: Show and Hide use the
        /// visibility prefix, and Enable and Disable use the disabled prefix.
        /// </summary>
        public const string DbVisPrefix = "item_vis";
        public const string DbDisPrefix = "item_dis";

        /// <summary>
        /// Serialized default hot spot; OrderedInit copies it into curHotSpot, and ResetToDefault
        /// restores HotSpot from it.
        /// </summary>
        [SerializeField]
        protected Vector2 hotSpot;

        [SerializeField, HideInInspector]
        protected SortingOrderProvider orderProvider;

        /// <summary>
        /// Cached transform, null until OrderedInit runs.
        /// </summary>
        protected Transform cTransform;
        protected Vector3   defPosition;
        protected Vector3   defScale;
        protected Quaternion defRotation;
        protected float      curRotAngle;
        protected Vector2    curRotCenter;
        protected Vector2    curHotSpot;
        /// <summary>
        /// Displacement that the last SetAngle or SetAngleSelf call added to localPosition.
        /// Position and LocalPosition subtract it so callers see the unrotated position, and it
        /// stays zero until a rotation is applied.
        /// </summary>
        protected Vector3    rotationShift = Utils.vector3Zero;
        /// <summary>
        /// Own disabled flag; the Disabled property also reports true whenever the object is
        /// inactive in the hierarchy.
        /// </summary>
        protected bool       disabled;

        protected SceneItemAbstract()
        {

        }

        public abstract SceneItemType Type { get; }
        public abstract Vector2 Size { get; }
        public SceneBase Scene { get; private set; }

        public InitOrderList Order
        {
            get { return InitOrderList.SceneItems; }
        }

        public virtual void OrderedInit()
        {
            cTransform    = transform;
            // The transform's instance ID serves as the key that the polygon caches and the click
            // collection use to find this item.
            Id            = cTransform.GetInstanceID();
            Name          = cTransform.name;

            // These defaults are what ResetToDefault restores; position is captured in world space
            // and rotation as the world rotation.
            defPosition   = cTransform.position;
            defScale      = cTransform.localScale;
            defRotation   = cTransform.rotation;

            curHotSpot    = hotSpot;
        }

        /// <summary>
        /// A unique instance ID of an item.
        /// </summary>
        public int Id { get; private set; }
        /// <summary>
        /// Item name.
        /// </summary>
        public string Name { get; private set; }

        public bool NameEquals(string itemName)
        {
            // Ordinal comparison that ignores case, so "Door" matches "door".
            return String.Equals(itemName, this.Name, StringComparison.OrdinalIgnoreCase);
        }

        public GameObject GameObject
        {
            get { return gameObject; }
        }

        public virtual Vector2 Scale
        {
            get
            {
                return cTransform.localScale;
            }
            set
            {
                cTransform.localScale = value;
            }
        }

        public virtual float Angle
        {
            get
            {
                return curRotAngle;
            }
        }

        public virtual Vector2 RotCenter
        {
            get
            {
                return curRotCenter;
            }
        }

        public Vector2 DefaultHotSpot
        {
            get
            {
                return hotSpot;
            }
        }

        public Vector2 HotSpot
        {
            get
            {
                return curHotSpot;
            }
            set
            {
                curHotSpot = value;
            }
        }

        public Vector2 HotSpotWithRotation
        {
            get
            {
                // The current hot spot, not the default one, is rotated by the angle set through
                // SetAngle or SetAngleSelf.
                return Utils.RotatePoint(HotSpot, curRotAngle);
            }
        }

        /// <summary>
        /// Rotates to an absolute angle around a world point. The rotation is first reset to
        /// defRotation and the previous shift removed, so repeated calls do not accumulate.
        /// RotateAround then moves and turns the transform, and the displacement it caused becomes
        /// the new rotationShift. Example with no parent offset: an item at (0,0) rotated 90
        /// degrees about (1,0) ends at (1,-1), so rotationShift is (1,-1).
        /// </summary>
        public virtual void SetAngle(Vector2 center, float angle)
        {
            curRotAngle = angle;
            curRotCenter = center;
            cTransform.rotation = defRotation;
            var oldPos = cTransform.localPosition - rotationShift;
            cTransform.localPosition = oldPos;
            cTransform.RotateAround(center, Vector3.forward, angle);
            rotationShift = cTransform.localPosition - oldPos;
        }

        public virtual void SetAngleSelf(Vector2 center, float angle)
        {
            curRotAngle = angle;
            cTransform.rotation = defRotation;
            var oldPos = cTransform.localPosition - rotationShift;
            cTransform.localPosition = oldPos;
            // The pivot is relative to the item. After the shift is removed, position plus Size
            // times center gives the pivot; for example, position (2,3), Size (4,2) and center
            // (0.5,0.5) give pivot (4,4).
            curRotCenter.x = cTransform.position.x + Size.x * center.x;
            curRotCenter.y = cTransform.position.y + Size.y * center.y;
            cTransform.RotateAround(curRotCenter, Vector3.forward, angle);
            rotationShift = cTransform.localPosition - oldPos;
        }

        public virtual void ResetToDefault()
        {
            // Cleared before Position is assigned, so the Position setter adds no stale rotation
            // offset.
            rotationShift = Utils.vector3Zero;
            Position = defPosition;
            HotSpot = DefaultHotSpot;
            cTransform.rotation = defRotation;
            cTransform.localScale = defScale;
            curRotAngle = 0.0f;
            orderProvider.SetDefaultSortingLayer();
            orderProvider.SetDefaultOrderInLayer();
        }

        public virtual void Show()
        {
            // Tests the object's own active flag, not its hierarchy state. An item under an
            // inactive parent therefore counts as shown and is not stored again.
            if (ActiveSelf)
                return;

            // The flag is stored under the current chapter, scene and item name before the object
            // is activated.
            DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, true, DbVisPrefix);
            Active = true;
        }
        public virtual void Hide()
        {
            if (!ActiveSelf)
                return;

            DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, false, DbVisPrefix);
            Active = false;
        }

        public virtual void Enable()
        {
            // Checks the raw flag rather than Disabled, so an item that is merely inactive but not
            // flagged is left untouched.
            if (!disabled)
                return;

            DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, false, DbDisPrefix);
            Disabled = false;
        }

        public virtual void Disable()
        {
            if (disabled)
                return;

            DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, true, DbDisPrefix);
            Disabled = true;
        }

        /// <summary>
        /// Determines whether an item is currently active.
        /// </summary>
        /// <value>
        /// <c>true</c> if it active; otherwise, <c>false</c>.
        /// </value>
        public virtual bool Active
        {
            get { return gameObject.activeInHierarchy; }
            set { gameObject.SetActive(value); }
        }

        /// <summary>
        /// Own flag: determines whether an item's game object itself is active.
        /// </summary>
        /// <value>
        /// <c>true</c> if it active; otherwise, <c>false</c>.
        /// </value>
        public bool ActiveSelf
        {
            get { return gameObject.activeSelf; }
            // Routed through Active so that any override of Active also applies here.
            set { Active = value; }
        }

        /// <summary>
        /// Logical interface flag: determines whether an item is disabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if it is inactive or disabled; otherwise, <c>false</c>.
        /// </value>
        public virtual bool Disabled
        {
            // The setter changes only the flag and stores nothing; persistence happens in Enable
            // and Disable.
            get { return !Active || disabled; }
            set { disabled = value; }
        }

        public Layer SortingLayer
        {
            get { return orderProvider.SortingLayer; }
            set { orderProvider.SortingLayer = value; }
        }

        public virtual int OrderInLayer
        {
            get { return orderProvider.OrderInLayer; }
            set { orderProvider.OrderInLayer = value; }
        }

        public void SetDefaultOrderInLayer()
        {
            orderProvider.SetDefaultOrderInLayer();
        }

        public void SetProviderInstance(SortingOrderProvider obj)
        {
            orderProvider = obj;
        }

        /// <summary>
        /// Non-rotated world position.
        /// </summary>
        public virtual Vector2 Position
        {
            get
            {
                // The stored rotation shift is subtracted, and z is dropped on read.
                return cTransform.position - (Vector3)rotationShift;
            }
            set
            {
                // Keeps the current z and adds back the rotation shift, so a rotated item stays
                // rotated around its new place.
                cTransform.position = new Vector3(value.x, value.y, cTransform.position.z) + rotationShift;
            }
        }

        /// <summary>
        /// Get non-rotated local position.
        /// </summary>
        public virtual Vector2 LocalPosition
        {
            get
            {
                return cTransform.localPosition - (Vector3)rotationShift;
            }
            set
            {
                cTransform.localPosition = new Vector3(value.x, value.y, cTransform.localPosition.z) + rotationShift;
            }
        }

        public virtual Vector2 CenterPosition
        {
            get
            {
                // When unrotated, the center is Position plus half the Size; for example, Position
                // (2,3) and Size (4,2) give (4,4).
                if (Angle == 0.0f)
                {
                    return Position + Size * 0.5f;
                }

                // When rotated, the half-size vector is rotated by Angle and added to the actual
                // transform position. For example, at 90 degrees a half size of (2,1) becomes
                // (-1,2).
                var pos = cTransform.position;
                var vec = Size * 0.5f;
                var angle = Angle * Mathf.Deg2Rad;
                var sin = (float)Math.Sin(angle);
                var cos = (float)Math.Cos(angle);

                return new Vector2((cos * vec.x - sin * vec.y) + pos.x,
                                   (sin * vec.x + cos * vec.y) + pos.y);
            }
            set
            {
                // Shifts Position by the difference between the wanted and current centers. With
                // size and angle unchanged, the center lands on the value; for example, moving the
                // center from (4,4) to (5,4) moves Position by (1,0).
                Position = Position + value - CenterPosition;
            }
        }


        public void SetSceneInstance(SceneBase sceneInstance)
        {
            Scene = sceneInstance;
        }
    }
}
