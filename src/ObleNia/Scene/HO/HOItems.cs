/*
 * HOParamsBase is a component that stores a serialized group name and difficulty, and Unity
 * requires a scene item component beside it. HiddenObject wraps an ISceneItem together with
 * optional IHOParams: its constructor copies the group name and difficulty and picks HOItemName,
 * and the sorting and scene-item members pass straight through to the wrapped item. Because the
 * parameters are copied once, later changes to the params object do not reach GroupName,
 * Difficulty or HOItemName. The wrapped scene item must be non-null, since every forwarded member
 * and, for an empty group, the constructor itself dereference it.
 */
using System;
using UnityEngine;
using ObleNia.Scene.SceneItems;

namespace ObleNia.Scene.HO
{
    /// <summary>
    /// Base implementation for HO parameters
    /// </summary>
    /// <seealso cref="ObleNia.Scene.HO.IHOParams" />
    [RequireComponent(typeof (ISceneItem))]
    public class HOParamsBase : MonoBehaviour, IHOParams
    {
        /// <summary>
        /// An empty value means the object is not a group item and is named by its scene item.
        /// </summary>
        [SerializeField]
        protected string groupName;

        [SerializeField]
        protected int difficulty;

        /// <summary>
        /// Virtual, so a subclass can supply the group name some other way.
        /// </summary>
        public virtual string GroupName => groupName;

        public int Difficulty => difficulty;
    }

    /// <summary>
    /// Main class for hidden object functionality
    /// </summary>
    /// <seealso cref="ObleNia.Scene.HO.IHiddenObject" />
    /// <seealso cref="ObleNia.Scene.SceneItems.ISceneItem" />
    /// <seealso cref="ObleNia.Scene.HO.IHOParams" />
    /// <seealso cref="ObleNia.Scene.HO.ISceneOrderHandler" />
    public class HiddenObject : IHiddenObject
    {
        /// <summary>
        /// Every forwarding member below dereferences this.
        /// </summary>
        protected ISceneItem sceneItem;
        /// <summary>
        /// Source of GroupName and Difficulty, read once in the constructor.
        /// </summary>
        protected IHOParams hoParams;

        /// <summary>
        /// Initializes a new instance of the <see cref="HiddenObject"/> class.
        /// </summary>
        /// <param name="sceneItem">scene item for HO object</param>
        /// <param name="hoParams">item params. If null default param values are assigned.</param>
        public HiddenObject(ISceneItem sceneItem, IHOParams hoParams)
        {
            this.sceneItem = sceneItem;
            this.hoParams = hoParams;
            // A null params object gives an empty group and difficulty 0.
            if (hoParams != null)
            {
                GroupName = hoParams.GroupName;
                Difficulty = hoParams.Difficulty;
            }
            else
            {
                GroupName = string.Empty;
                Difficulty = 0;
            }
            
            // Example: group "Keys" gives HOItemName "Keys"; an empty group with a scene item
            // named "Key_01" gives "Key_01", read through Name from the wrapped item.
            HOItemName = !string.IsNullOrEmpty(GroupName) ? GroupName : Name;
        }

        public ISceneItem SceneItem => sceneItem;

        /// <summary>
        /// Name of HO object.
        /// If HOParams are attached this will return group name.
        /// If no HOParams defaults to Name
        /// </summary>
        public string HOItemName { get; protected set; }

        /// <summary>
        /// Uses the same emptiness test as the HOItemName choice, so a group item is always named
        /// by its group.
        /// </summary>
        public bool IsGroupItem => !string.IsNullOrEmpty(GroupName);

        #region ISceneOrderHandler

        /// <summary>
        /// Sorting changes go to the wrapped item, so they show on the same renderer the scene item
        /// controls.
        /// </summary>
        public Layer SortingLayer
        {
            get { return sceneItem.SortingLayer; }
            set { sceneItem.SortingLayer = value; }
        }

        public int OrderInLayer
        {
            get { return sceneItem.OrderInLayer; }
            set { sceneItem.OrderInLayer = value; }
        }

        public void SetDefaultOrderInLayer()
        {
            sceneItem.SetDefaultOrderInLayer();
        }

        public void SetProviderInstance(SortingOrderProvider obj)
        {
            sceneItem.SetProviderInstance(obj);
        }

        #endregion

        #region ISceneItem

        /// <summary>
        /// Identity, visibility and transform members all read or write the wrapped item, which
        /// holds the state; HiddenObject keeps none of its own.
        /// </summary>
        public SceneItemType Type => sceneItem.Type;

        public int Id => sceneItem.Id;

        public string Name => sceneItem.Name;

        /// <summary>
        /// Name matching follows whatever rules the wrapped item applies.
        /// </summary>
        public bool NameEquals(string itemName)
        {
            return sceneItem.NameEquals(itemName);
        }

        public GameObject GameObject
        {
            get { return sceneItem.GameObject; }
        }

        public void Show()
        {
            sceneItem.Show();
        }

        public void Hide()
        {
            sceneItem.Hide();
        }

        public void Enable()
        {
            sceneItem.Enable();
        }

        public void Disable()
        {
            sceneItem.Disable();
        }

        public bool Active
        {
            get { return sceneItem.Active; }
            set { sceneItem.Active = value; }
        }

        public bool ActiveSelf
        {
            get { return sceneItem.ActiveSelf; }
            set { sceneItem.ActiveSelf = value; }
        }

        public bool Disabled
        {
            get { return sceneItem.Disabled; }
            set { sceneItem.Disabled = value; }
        }

        public Vector2 Position
        {
            get { return sceneItem.Position; }
            set { sceneItem.Position = value; }
        }

        public Vector2 LocalPosition
        {
            get { return sceneItem.LocalPosition; }
            set { sceneItem.LocalPosition = value; }
        }

        public Vector2 CenterPosition
        {
            get { return sceneItem.CenterPosition; }
            set { sceneItem.CenterPosition = value; }
        }

        public Vector2 Scale
        {
            get { return sceneItem.Scale; }
            set { sceneItem.Scale = value; }
        }

        public Vector2 Size => sceneItem.Size;

        public float Angle => sceneItem.Angle;

        public Vector2 RotCenter => sceneItem.RotCenter;

        public Vector2 DefaultHotSpot => sceneItem.DefaultHotSpot;

        public Vector2 HotSpot
        {
            get { return sceneItem.HotSpot; }
            set { sceneItem.HotSpot = value; }
        }

        public Vector2 HotSpotWithRotation => sceneItem.HotSpotWithRotation;

        public void SetAngle(Vector2 center, float angle)
        {
            sceneItem.SetAngle(center, angle);
        }

        public void SetAngleSelf(Vector2 center, float angle)
        {
            sceneItem.SetAngleSelf(center, angle);
        }

        /// <summary>
        /// Resets only the scene item; GroupName, Difficulty and HOItemName stay as copied at
        /// construction.
        /// </summary>
        public void ResetToDefault()
        {
            sceneItem.ResetToDefault();
        }

        #endregion

        #region IHOParams

        /// <summary>
        /// Name of group
        /// </summary>
        public string GroupName { get; protected set; }

        /// <summary>
        /// Difficulty of item
        /// </summary>
        public int Difficulty { get; protected set; }

        #endregion
    }
}
