// The host's part, which the engine plays on the phone: it builds the scene that AppManager and PanelManager
// look up, sets AppManager's inspector fields, calls OnEnable and Start, and passes typed taps to AppManager.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Stands in for the engine's scene loading and input. LoadScene builds a fresh scene and returns
/// its AppManager, Tap turns one text line into one call on it, and Main reads such lines until
/// standard input ends.
/// </summary>
public static class Host
{
	/// <summary>Builds the scene; submitURL stays the code's own address when no URL is given.</summary>
	public static AppManager LoadScene(string submitURL = null)
	{
		SceneManager.LoadScene("Main");
		GameObject canvas = new GameObject("Canvas");
		// 1440 by 2560 matches Screen's size, and PanelManager.doSlideOut reads this width as the
		// place where a panel is out of view.
		canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1440,2560);
		// A screen space canvas sits at the centre of the screen.
		canvas.transform.localPosition = new Vector3(720,1280,0);
		new GameObject("SystemManagers").AddComponent<PanelManager>();
		// Panels put at x 1440 start slid out; only Panel-MainMenu, at 0, starts in view.
		Transform composite = Add("Panel-Composite", canvas.transform, 1440).transform;
		Transform stickerItems = Add("Panel-StickerCategoryItems", canvas.transform, 1440).transform;
		Transform stampSelect = Add("Panel-StampSelect", canvas.transform, 1440).transform;
		Transform wishInput = Add("Panel-WishInput", canvas.transform, 1440).transform;
		Add("Panel-MainMenu", canvas.transform, 0);
		foreach(string panel in new[] {"Panel-Sticker", "Panel-StickerManipulate", "Panel-End"})
		{
			Add(panel, canvas.transform, 1440);
		}
		Add("FinalImage", composite, 0).AddComponent<RawImage>();
		Sprite defaultStamp = new Sprite { name = "DefaultStamp" };
		Add("FinalStamp", composite, 0).AddComponent<Image>().sprite = defaultStamp;
		Add("StickersOnPic", composite, 0);
		Add("WhiteFlash", canvas.transform, 0).AddComponent<Image>();
		Sprite stickerInvisi = new Sprite { name = "StickerInvisi" };
		GameObject finalSticker = Add("FinalSticker", composite, 9999);
		finalSticker.AddComponent<Image>().sprite = stickerInvisi;
		finalSticker.GetComponent<RectTransform>().sizeDelta = new Vector2(200,200);
		Add("SelectedStickerPoolContainer", canvas.transform, 9999);
		Add("StickerPoolContainer", canvas.transform, 9999);
		Add("StickerSelectionDisplayContent", stickerItems, 0);
		Add("StickerCategoryName", stickerItems, 0).AddComponent<Text>();
		for(int t=0; t<4; t++)
		{
			Add("Stamp"+t, stampSelect, 0).AddComponent<Image>().sprite = new Sprite { name = "Stamp"+t };
		}
		foreach(string input in new[] {"WishInput", "NameInput", "ContactInput", "EmailInput"})
		{
			Add(input, wishInput, 0).AddComponent<InputField>();
		}

		// AddComponent already runs AppManager's OnEnable before any field below is set; Start is
		// invoked only after all of them are, so it can read them.
		GameObject appObject = new GameObject("AppManager");
		AppManager app = appObject.AddComponent<AppManager>();
		appObject.AddComponent<AudioSource>();
		app.stickButtonPrefab = new GameObject("StickerEntry");
		app.stickButtonPrefab.AddComponent<Image>();
		app.stickButtonPrefab.GetComponent<RectTransform>().sizeDelta = new Vector2(200,200);
		app.StickersAnimals = Placeholders("Animals");
		app.StickersLandmarks = Placeholders("Landmarks");
		app.StickersFoods = Placeholders("Foods");
		app.StickersFlowers = Placeholders("Flowers");
		app.stickerInvisi = stickerInvisi;
		app.defaultStamp = defaultStamp;
		app.stickerDragable = true;
		// Without a URL the field keeps the value AppManager already holds.
		app.submitURL = submitURL ?? app.submitURL;
		app.Invoke("Start", 0);
		return app;
	}

	static GameObject Add(string name, Transform parent, float x)
	{
		GameObject obj = new GameObject(name);
		obj.transform.SetParent(parent);
		obj.transform.localPosition = new Vector3(x,0,0);
		return obj;
	}

	/// <summary>Blank placeholder sprites standing for a category's art.</summary>
	static Sprite[] Placeholders(string category)
	{
		// Three per category, for example Animals0, Animals1 and Animals2.
		return Enumerable.Range(0,3).Select(t => new Sprite { name = category+t }).ToArray();
	}

	/// <summary>Passes one typed tap to AppManager (see the README).</summary>
	public static void Tap(AppManager app, string line)
	{
		// Splits once, so "type WishInput Happy days" gives field WishInput and text "Happy days".
		string[] words = line.Split(' ', 2);
		string rest = words.Length > 1 ? words[1] : string.Empty;
		if(words[0] == "type")
		{
			string[] field = rest.Split(' ', 2);
			GameObject.Find(field[0]).GetComponent<InputField>().text = field.Length > 1 ? field[1] : string.Empty;
			return;
		}
		if(words[0] == "OnDrag")
		{
			// The form is "OnDrag <object> <x> <y>"; the pointer is set before the call so the
			// handler sees the new place.
			string[] drag = rest.Split(' ');
			Input.mousePosition = new Vector3(float.Parse(drag[1]),float.Parse(drag[2]),0);
			app.OnDrag(GameObject.Find(drag[0]).transform);
			return;
		}
		// Any other tap names a public AppManager method; an unknown name throws
		// ArgumentException, which Main prints.
		MethodInfo method = typeof(AppManager).GetMethod(words[0]) ?? throw new ArgumentException("No such tap: "+words[0]);
		object[] args = method.GetParameters().Select(p => Argument(p.ParameterType, rest)).ToArray();
		// DoNotWrapExceptions lets the method's own exception, such as a FormatException, reach
		// the caller instead of a TargetInvocationException.
		method.Invoke(app, BindingFlags.DoNotWrapExceptions, null, args, null);
	}

	static object Argument(Type type, string rest)
	{
		if(type == typeof(string))
		{
			return rest;
		}
		if(type == typeof(bool))
		{
			// An entry tapped in the browser.
			return false;
		}
		// Other parameters come from the scene object the rest names: a Transform gets its
		// transform, an Image its Image, and any other type its Image's sprite.
		GameObject obj = GameObject.Find(rest) ?? throw new ArgumentException("No such object: "+rest);
		if(type == typeof(Transform))
		{
			return obj.transform;
		}
		Image image = obj.GetComponent<Image>();
		return type == typeof(Image) ? image : image.sprite;
	}

	static void Main(string[] args)
	{
		int urlAt = Array.IndexOf(args, "--submit-url");
		AppManager app = LoadScene(urlAt >= 0 ? args[urlAt + 1] : null);
		string line;
		while((line = Console.ReadLine()) != null)
		{
			try
			{
				Tap(app, line);
			}
			catch(Exception e)
			{
				// As the engine logs an exception and goes on.
				Console.WriteLine(e.GetType().Name+": "+e.Message);
			}
		}
	}
}
