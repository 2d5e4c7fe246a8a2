using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Slides the app's panels into and out of view, and flashes an image when the picture is taken.
/// </summary>
public class PanelManager : MonoBehaviour
{
	private int animationFrames = 10;

	public void doSlideIn(Transform panel)
	{
		// In view is the centre of the canvas.
		StartCoroutine(slidePanel(panel, Vector3.zero));
	}

	public void doSlideOut(Transform panel)
	{
		// Out of view is off the canvas by its reference width.
		Vector2 canvasSize = GameObject.Find("Canvas").GetComponent<CanvasScaler>().referenceResolution;
		StartCoroutine(slidePanel(panel, new Vector3(canvasSize.x,0,0)));
	}

	public void imageFlash(Image flashImage)
	{
		StartCoroutine(fadeImage(flashImage));
	}

	IEnumerator slidePanel(Transform panel, Vector3 target)
	{
		Vector3 start = panel.localPosition;
		for(int t=1; t<=animationFrames; t++)
		{
			panel.localPosition = Vector3.Lerp(start, target, (float)t / animationFrames);
			yield return null;
		}
	}

	IEnumerator fadeImage(Image flashImage)
	{
		// Fully opaque first, then transparent over the frames.
		for(int t=animationFrames; t>=0; t--)
		{
			flashImage.color = new Color(1,1,1,(float)t / animationFrames);
			yield return null;
		}
	}
}
