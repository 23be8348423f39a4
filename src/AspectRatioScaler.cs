/*
 * Scales this object by how the full table area's rect size compares with the unscaled table's
 * rect size. The scale is applied per axis, or by the mean of both ratios.
 */
using UnityEngine;

public class AspectRatioScaler : MonoBehaviour
{
	public enum AspectRatioMode { NonUniform, UniformWithAverage }
	public AspectRatioMode mode;

	void Start()
	{
		Rect rectInSourceSpace = IngameScene.fullTableArea.GetComponent<RectTransform>().rect;
		GameObject unscaledTable = GameObject.FindGameObjectWithTag("TableUnscaled");
		Rect rectInParentSpace = unscaledTable.GetComponent<RectTransform>().rect;
		
		float widthRatio = rectInSourceSpace.width / (rectInParentSpace.width);
		float heightRatio = rectInSourceSpace.height / (rectInParentSpace.height);

		Vector3 scale = gameObject.transform.localScale;
		if (mode == AspectRatioMode.UniformWithAverage)
		{
			var avg = (widthRatio + heightRatio) / 2;
			widthRatio = avg;
			heightRatio = avg;
		}
		scale.x *= widthRatio;
		scale.y *= heightRatio;
		// z becomes the larger of the new x and y, whatever it was before: x 2 and y 3 give z 3.
		scale.z = Mathf.Max(scale.x, scale.y);
		gameObject.transform.localScale = scale;
	}
}
