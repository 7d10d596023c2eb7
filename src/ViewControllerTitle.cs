/*
 * Header title with left and right spacers; setSpace gives both spacers the same default width, so
 * the title's padding stays symmetric.
 */
using System.Collections;using UnityEngine;

public class ViewControllerTitle : MonoBehaviour
{
	[SerializeField] public GSLayoutV2 layout;
	[SerializeField] public GSUIText title;
	[SerializeField] private GSLayoutV2 _layoutLeftSpace1;
	[SerializeField] private GSLayoutV2 _layoutRightSpace1;
	public void setSpace(float space)
	{
		_layoutLeftSpace1.dWidth.defaultValue = space;
		_layoutRightSpace1.dWidth.defaultValue = space;
	}
}
