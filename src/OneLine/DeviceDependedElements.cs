/*
 * Adjusts UI elements once at start: it scales them when the screen is narrower than the reference
 * width, then assigns tablet or phone sprites by device type. The elements to scale and the
 * image-to-sprite pairs come from serialized inspector arrays.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace OneLine
{
	public class DeviceDependedElements : MonoBehaviour
	{
		[Serializable]
		public class DeviceImageSettings
		{
			public Image Image;
			public Sprite PhoneSprite;
			public Sprite TabletSprite;
		}
		
		[SerializeField] 
		private Vector2 _referenceResolution;
		
		[SerializeField] 
		private RectTransform[] _verticalScale;
		
		[SerializeField] 
		private RectTransform[] _horizontalScale;
		
		[SerializeField] 
		private DeviceImageSettings[] _deviceImageSettings;

		private void Start()
		{
			ScaleElements();
			ChangeSprites();
		}

		private void ScaleElements()
		{
			// With a reference width of 1080 on a 720-wide screen, the ratio is 1.5. Vertical
			// elements stretch their Y scale by 1.5 and horizontal elements their X scale.
			float widthRatio = _referenceResolution.x / Screen.width;
			
			if (widthRatio > 1)
			{
				for (int i = 0; i < _verticalScale.Length; i++)
				{
					RectTransform element = _verticalScale[i];
					Vector3 localScale = element.localScale;
					element.localScale = new Vector3(localScale.x, localScale.y * widthRatio, localScale.z);
				}
				
				for (int i = 0; i < _horizontalScale.Length; i++)
				{
					RectTransform element = _horizontalScale[i];
					Vector3 localScale = element.localScale;
					element.localScale = new Vector3(localScale.x * widthRatio, localScale.y, localScale.z);
				}
			}
			else if (widthRatio % 1 > 0.01f)
			{
				for (int i = 0; i < _verticalScale.Length; i++)
				{
					RectTransform element = _verticalScale[i];
					Vector3 lossyScale = element.lossyScale;
					Vector3 localScale = element.localScale;
					// Only vertical elements are snapped here. A height of 100 at lossy Y 0.755
					// gives 75.5, which rounds to 76, so the local Y scale is multiplied by about
					// 1.0066 to give a whole-unit height.
					float precScale = element.rect.height * lossyScale.y;
					float roundedScale = Mathf.Round(precScale);
					float inverseScale = roundedScale / precScale;
					element.localScale = new Vector3(localScale.x, localScale.y * inverseScale, localScale.z);
				}
			}
		}
		
		private void ChangeSprites()
		{
			// An empty array returns before the device type is read.
			if (_deviceImageSettings.Length == 0)
			{
				return;
			}
			
			bool isTablet = ScreenUtils.DeviceType == ScreenUtils.TypeOfMobileDevice.Tablet;
			if (isTablet)
			{
				for (int i = 0; i < _deviceImageSettings.Length; i++)
				{
					DeviceImageSettings settings = _deviceImageSettings[i];
					settings.Image.sprite = settings.TabletSprite;
				}
			}
			else
			{
				for (int i = 0; i < _deviceImageSettings.Length; i++)
				{
					DeviceImageSettings settings = _deviceImageSettings[i];
					settings.Image.sprite = settings.PhoneSprite;
				}
			}
		}
	}
}
