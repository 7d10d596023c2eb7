/*
 * Sets the progress layout's default width to 1.2 under the "ar" localization.
 */
using UnityEngine;

public class PictureSetuper : MonoBehaviour
{
	[SerializeField]
	private GSLayoutV2 _progress;

	private void Start()
	{
		if (GameUtils.app_localization == "ar")
		{
			_progress.dWidth.defaultValue = 1.2f;
		}
	}
}
