/*
 * Assigns a camera's Unity layer, looked up by camera name or taken from the active camera, to all
 * objects that Utils.AllObjectsOf returns for a root transform.
 */
using UnityEngine;

namespace ObleNia.Scene {

	public static class SceneTools {
		public static void SetLayerForCamera( this Transform root, string cameraName ) {
			int layer = CameraTools.CameraManager.GetCameraLayer(cameraName);
			// A negative layer means the named camera gave no usable layer, so every object keeps
			// its current layer.
			if( layer < 0 ) {
				return;
			}

			foreach( var obj in Utils.AllObjectsOf(root) ) {
				obj.gameObject.layer = layer;
			}
		}

		public static void SetActiveCameraLayer( Transform root ) {
			int layer = CameraTools.CameraManager.GetActiveCameraLayer();

			foreach( var obj in Utils.AllObjectsOf(root) ) {
				obj.gameObject.layer = layer;
			}
		}
	}

}
