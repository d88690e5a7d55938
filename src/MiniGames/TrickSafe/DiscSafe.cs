/*
 * Models a rotary dial: RotateDisk turns the sprite by the change in pointer angle around its
 * centre, keeps the total in [0, 360) and rounds it to the nearest of valuesCount steps counted
 * from the start angle. A changed value raises ChangeDiskValueEvent with direction set from the
 * last movement. ResetDiscSafe sets the start angle, and turning only engages when a press lands
 * outside the dead zone.
 */
using System;
using UnityEngine;

using Game.Scene;
using ObleNia.Scene.SceneItems;

namespace MiniGames.TrickSafe
{
	public class DiscSafe
	{
		public SoundStopper soundStopper;
		
		public event Action ChangeDiskValueEvent = delegate { };

		public int diskValue;
		public bool diskIsRotate;
		public int direction;
		
		private readonly SceneItemSprite _disk;
		private readonly Vector2 _centerRotate;
		
		private readonly int _valuesCount;
		private readonly float _step;
		private readonly float _deadZoneRadius;
		private readonly float _initAngle;

		private float _angle;
		private float _lastAngle;
		private int _lastDiskValue;

		public DiscSafe(SceneItemSprite disk, int valuesCount, float deadZoneRadius, float initAngle, GameLocation scene, string soundName)
		{
			soundStopper = new SoundStopper(scene, soundName);

			_disk = disk;
			_valuesCount = valuesCount;
			_step = 360f / _valuesCount;
			_deadZoneRadius = deadZoneRadius;
			_initAngle = initAngle;
			
			_centerRotate = _disk.Position + _disk.Size * 0.5f;
		}

		public void ResetDiscSafe()
		{
			_angle = _initAngle;
			_disk.SetAngle(_centerRotate, _angle);
			
			diskValue = 0;
			direction = 0;
			_lastDiskValue = 0;
			diskIsRotate = false;

			soundStopper.StopImmediately();
		}
		
		//Начать крутить диск.
		public void StartRotateDisk(Vector2 pos)
		{
			if((pos - _centerRotate).magnitude > _deadZoneRadius)
			{
				diskIsRotate = true;

				_lastAngle = Helper.FindAngle(_centerRotate, pos);

				soundStopper.Start();
			}
		}
		
		public void RotateDisk(Vector2 pos)
		{
			if (!diskIsRotate)
			{
				return;
			}

			float curAngle = Helper.FindAngle(_centerRotate, pos);
			
			// Wraps the delta to (-180, 180] so crossing zero turns the short way: last 350 and
			// current 10 give -340, then 20.
			float angle = curAngle - _lastAngle;
			
			if(angle > 180f)
			{
				angle-=360f;
			}
			else if(angle <= -180f)
			{
				angle+=360f;
			}
			
			if(!angle.Equals(0f))
			{
				_angle += angle;
				
				if(_angle >= 360f)
				{
					_angle-=360f;
				}
				else if(_angle < 0f)
				{
					_angle+=360f;
				}

				_lastAngle = curAngle;
				
				_disk.SetAngle(_centerRotate, _angle);
				
				soundStopper.Start();
				
				//значение диска зависит от угла и он начитается с цифры на которой стоит стрелка.
				float angleDiskValue = _angle - _initAngle;
				
				if(angleDiskValue < 0f)
				{
					angleDiskValue+=360f;
				}
				
				diskValue = Mathf.FloorToInt(angleDiskValue/_step);
				
				// Rounds to the nearest step: 10 values give 36-degree steps, so 70 degrees past
				// the start floors to 1 with 34 left over, which exceeds 18 and makes 2; 350
				// degrees becomes 10, then 0 after the modulo.
				if (angleDiskValue - diskValue * _step > 0.5f*_step)
				{
					diskValue++;
				}
				
				diskValue %= _valuesCount;
				
				if (diskValue != _lastDiskValue)
				{
					_lastDiskValue = diskValue;
					//Определяет куда крутим диск, по часовой или обратной.
					direction = (angle > 0f) ? 1 : -1;

					ChangeDiskValueEvent();
				}
			}
			else
			{
				// No movement this frame stops the sound while the disk stays engaged.
				soundStopper.Stop();
			}
		}
	
		//Закончит крутить диск диск.
		public void StopRotateDisk()
		{
			if(!diskIsRotate)
			{
				return;
			}

			diskIsRotate = false;
			
			soundStopper.Stop();
		}
	}
}
