/*
 * Lets the user pick a photo from the camera or gallery, place stickers and a stamp on it, then
 * capture the screen, save it, upload it and offer to share it. An Android plugin event delivers
 * the photo path to texturePathRetrieved. That method reads the EXIF orientation into a field
 * before processImage uses it to rotate and scale the image. Sticker buttons and placed stickers
 * come from two object pools built once in Start and reused. The selected sticker transform is the
 * target of every editing button. The screenshot chain runs scheduleScreenShot, prepareScreenShot,
 * takeScreenshot, then doUpload. Those steps pass the image through the ss fields, which reset
 * clears.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using ExifLib;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AppManager : MonoBehaviour 
{
	private string appName ="Photo+";
	/// <summary>
	/// Filled by prepareScreenShot with the capture time, so the file name and the uploaded
	/// ImageDateTime field carry the same stamp.
	/// </summary>
	private string dateTime = string.Empty;
	private string datetimeFormat = "ddMMyyyyHHmmss";


	public string submitURL = "https://www.photo-submit.example/arSubmit.php";
	/// <summary>
	/// ExifLib's orientation value as text, written by texturePathRetrieved and read by
	/// processImage, so the read must happen first.
	/// </summary>
	private string imageOrientation;
	private Transform selectedImageObj;
	/// <summary>
	/// Start sets all four EXIF rotations to -90 degrees about z; only the no-EXIF portrait case
	/// uses identity.
	/// </summary>
	private Quaternion exifTransformPortraitRot;
	private Quaternion exifTransformLandscapeRot;
	private Quaternion exifTransformSelfiePortraitRot;
	private Quaternion exifTransformSelfieLandscapeRot;
	private Quaternion noExifTransformPortraitRot;
	private Quaternion noExifTransformLandscapeRot;
	/// <summary>
	/// Per-aspect scales for the image object; 0.5625 is 9/16 and 0.75 is 3/4, so the landscape
	/// entries flatten the height by the aspect ratio.
	/// </summary>
	private Vector3 photoTransform169PortraitScale;
	private Vector3 photoTransform169LandscapeScale;
	private Vector3 photoTransform43PortraitScale;
	private Vector3 photoTransform43LandscapeScale;

	public GameObject stickButtonPrefab;

	public Sprite[] StickersAnimals;
	public Sprite[] StickersLandmarks;
	public Sprite[] StickersFoods;
	public Sprite[] StickersFlowers;

	/// <summary>
	/// Size of the sticker-button pool; a category with more sprites than this would index past the
	/// pool in displayStickerEntries.
	/// </summary>
	private int MaxStickerPerCat = 200;	
	private List<GameObject> stickerPool = new List<GameObject>();
	private Transform stickerPoolContainer;
	/// <summary>
	/// Parks pooled objects far outside the visible canvas instead of deactivating them.
	/// </summary>
	private Vector3 stickerHidePosition = new Vector3(9999,9999,9999);


	private Transform stickerSelectionDisplay;
	private Vector3 stickerSelectionDisplayPosOrg;
	private Text stickerCategoryName;
	private Sprite selectedSticker;

	private int MaxStickerPerPic = 25;
	private List<GameObject> selectedStickerPool = new List<GameObject>();
	private GameObject StickerObj;
	private Transform selectedStickerObj;
	private Transform selectedStickerPoolContainer;
	private Transform stickersOnPic;
	private Vector3 selectedStickerHidePosition = new Vector3(9999,9999,9999);
	/// <summary>
	/// OnDrag ignores all drags while this is false.
	/// </summary>
	public bool stickerDragable;
	public Sprite stickerInvisi;
	private float stickerScaleMax = 1.5f;
	private float stickerScaleMin = 0.5f;

	public Sprite defaultStamp;
	private Image stampImage;

	private Texture2D ssTexture;
	private byte[] ssImageData;
	private string ssName;
	private string ssPath;
	private string ssDateTime;

	private Image flashImage;

	private PanelManager panMan;


	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps the handler from running while the
	/// object is disabled or being added twice.
	/// </summary>
	private void OnEnable()
	{
		EtceteraAndroidManager.albumChooserSucceededEvent += texturePathRetrieved;
		EtceteraAndroidManager.photoChooserSucceededEvent += texturePathRetrieved;
		Debug.Log("OnEnable");
	}

	private void OnDisable()
	{
		EtceteraAndroidManager.albumChooserSucceededEvent -= texturePathRetrieved;
		EtceteraAndroidManager.photoChooserSucceededEvent -= texturePathRetrieved;
		Debug.Log("OnDisable");
	}


	// Use this for initialization
	void Start () 
	{

		// With multitouch off, only one touch drives OnDrag at a time.
		Input.multiTouchEnabled = false;
		panMan = GameObject.Find("SystemManagers").GetComponent<PanelManager>();

		//------------- Init vars -------------------
		selectedImageObj = GameObject.Find("FinalImage").transform;
		exifTransformPortraitRot = Quaternion.Euler(new Vector3(0,0,-90));
		exifTransformLandscapeRot = Quaternion.Euler(new Vector3(0,0,-90));
		exifTransformSelfiePortraitRot = Quaternion.Euler(new Vector3(0,0,-90));
		exifTransformSelfieLandscapeRot = Quaternion.Euler(new Vector3(0,0,-90));
		noExifTransformPortraitRot = Quaternion.identity;
		noExifTransformLandscapeRot = Quaternion.Euler(new Vector3(0,0,-90));

		photoTransform169PortraitScale = Vector3.one;
		photoTransform169LandscapeScale = new Vector3(1.78f,0.5625f,1);
		photoTransform43PortraitScale = new Vector3(1.34f,1,1);
		photoTransform43LandscapeScale = new Vector3(1.8f,0.75f,1);
		//-----------------------------------------


		stickerSelectionDisplay = GameObject.Find("StickerSelectionDisplayContent").transform;
		// Saved so resetStickerEntries can scroll the list back to its starting position.
		stickerSelectionDisplayPosOrg = stickerSelectionDisplay.GetComponent<RectTransform>().transform.localPosition;
		stickerPoolContainer = GameObject.Find("StickerPoolContainer").transform;
		stickerCategoryName = GameObject.Find("StickerCategoryName").GetComponent<Text>();
		// Creating every button up front means switching categories only reassigns sprites and
		// positions. Each one copies the Canvas scale so it matches the UI when reparented.
		for(int t=0; t<( MaxStickerPerCat ); t++)// -- pre-instantiate stickers into pool for ease of Sticker Category switching
		{
			stickerPool.Add((GameObject)Instantiate(stickButtonPrefab));
			stickerPool[t].transform.localScale = GameObject.Find("Canvas").transform.localScale;
			stickerPool[t].transform.SetParent(stickerPoolContainer);
		}



		StickerObj = GameObject.Find("FinalSticker");
		selectedStickerPoolContainer = GameObject.Find("SelectedStickerPoolContainer").transform;
		stickersOnPic = GameObject.Find("StickersOnPic").transform;
		// The number of placed stickers is capped by this pool; selectSticker refuses new stickers
		// once all 25 are on the picture.
		for(int t=0; t<MaxStickerPerPic; t++)
		{
			selectedStickerPool.Add((GameObject)Instantiate(StickerObj));
			selectedStickerPool[t].transform.localScale = GameObject.Find("Canvas").transform.localScale;
			selectedStickerPool[t].transform.SetParent(selectedStickerPoolContainer);
		}

		stampImage = GameObject.Find("FinalStamp").GetComponent<Image>();
		flashImage = GameObject.Find("WhiteFlash").GetComponent<Image>();
	}

	//================= Function Buttons ============================

	public void SelectCamera()
	{
		EtceteraAndroid.promptToTakePhoto(this.name);
	}

	public void SelectGallery()
	{
		EtceteraAndroid.promptForPictureFromAlbum(this.name);
	}

	public void SelectFollow()
	{
		Application.OpenURL("https://www.social-page.example/photo-page");
	}


	public void SelectLILY()
	{
		Application.OpenURL("http://www.organisation.example");
	}


	//================== Image Processing ========================

	public void texturePathRetrieved(string imagePath)
	{
		// Plugin callback with the chosen file path. The EXIF orientation is read before the
		// texture is loaded, because processImage depends on imageOrientation.
		Debug.Log ("textureLoaded");
		Debug.Log ("Image Path is : "+imagePath);
		FileInfo imageFI = new FileInfo(imagePath);
		JpegInfo imageInfo = ExifReader.ReadJpeg(imageFI);
		Debug.Log (" ========= Orientation is : "+imageInfo.Orientation.ToString());
		imageOrientation = imageInfo.Orientation.ToString();
		Texture2D imageTex = EtceteraAndroid.textureFromFileAtPath(imagePath);
		processImage(imageTex);
	}

	void processImage(Texture2D inputTex)
	{
		// Compresses the texture in place before it is shown; true asks for high-quality
		// compression.
		inputTex.Compress(true);
		float aspect = (float)inputTex.width / (float)inputTex.height;
		Debug.Log ("Width and Height is : "+inputTex.width+"  X  "+inputTex.height);
		Debug.Log ("Aspect Ratio is : "+aspect);
		Vector3 transformScale = Vector3.one;
		// Thresholds bracket the common ratios. 1080x1920 gives 0.5625, which is 16:9 portrait,
		// and 3:4 gives 0.75, which is 4:3 portrait. 1920x1080 gives 1.78, which is 16:9
		// landscape, and 4:3 gives 1.33, which is 4:3 landscape. Anything from 0.76 to 1.3, such
		// as a square 1.0, keeps a scale of one.
		if(aspect < 0.57f)
		{
			Debug.Log ("Image file is 16:9 Portrait");
			transformScale = photoTransform169PortraitScale;
		}
		else if(aspect < 0.76f)
		{
			Debug.Log ("Image file is 4:3 Portrait");
			transformScale = photoTransform43PortraitScale;
		}
		else if(aspect > 1.70f)
		{
			Debug.Log ("Image is file 16:9 Landscape");
			transformScale = photoTransform169LandscapeScale;
		}
		else if(aspect > 1.3f)
		{
			Debug.Log ("Image is file 4:3 Landscape");
			transformScale = photoTransform43LandscapeScale;
		}

		// The string values match the names of ExifLib's orientation enum; "0" means the tag was
		// absent, and it and any other value are handled by the image's dimensions.
		if(imageOrientation == "TopLeft")
		{
			Debug.Log ("Image is TopLeft Landscape");
			stampImage.transform.rotation = Quaternion.Euler(new Vector3(0,0,270));
			selectedImageObj.localRotation = exifTransformLandscapeRot;
		}
		else if(imageOrientation == "TopRight")
		{
		Debug.Log ("Image is TopRight Portrait");
			stampImage.transform.rotation = Quaternion.Euler(new Vector3(0,0,0));
			selectedImageObj.localRotation = exifTransformPortraitRot;
		}
		else if(imageOrientation == "BottomLeft")
		{
		Debug.Log ("Image is BottomLeft Portrait");
			stampImage.transform.rotation = Quaternion.Euler(new Vector3(0,0,0));
			selectedImageObj.localRotation = exifTransformSelfiePortraitRot;
			// Negating both x and y scale turns the flat image by 180 degrees on top of the
			// rotation above.
			transformScale = new Vector3(-transformScale.x,-transformScale.y,transformScale.z);
		}
		else if(imageOrientation == "BottomRight")
		{
		Debug.Log ("Image is BottomRight Landscape");
			stampImage.transform.rotation = Quaternion.Euler(new Vector3(0,0,270));
			selectedImageObj.localRotation = exifTransformSelfieLandscapeRot;
			transformScale = new Vector3(-transformScale.x,-transformScale.y,transformScale.z);
		}
		else
		{
			Debug.Log ("Image has no EXIF or EXIF does not have Orientation Info");
			//check image dimension for orientation
			if(inputTex.width > inputTex.height)
			{
				Debug.Log ("Image is Landscape");
				stampImage.transform.rotation = Quaternion.Euler(new Vector3(0,0,0));
				selectedImageObj.localRotation = noExifTransformLandscapeRot;
			}
			else
			{
				Debug.Log ("Image is Portrait");
				stampImage.transform.rotation = Quaternion.Euler(new Vector3(0,0,0));
				selectedImageObj.localRotation = noExifTransformPortraitRot;
			}
		}

	// Scale and texture are applied only after the branches above, because the orientation
	// branches may have flipped the scale.
	selectedImageObj.localScale = transformScale;
	selectedImageObj.GetComponent<RawImage>().texture = inputTex;

	// Swaps the main menu for the compositing and sticker panels once the photo is in place.
	panMan.doSlideOut(GameObject.Find("Panel-MainMenu").transform);
	panMan.doSlideIn(GameObject.Find("Panel-Composite").transform);
	panMan.doSlideIn(GameObject.Find("Panel-Sticker").transform);
	}

	//================ Stickers Control ===========================

	public void selectCategory(string catName)
	{
		// An unknown category name leaves the list untouched. "Random" places a sticker directly
		// and also leaves the list untouched, because displayStickers stays null.
		Sprite[] displayStickers = null;
		if(catName == "Animals")
		{
			displayStickers = StickersAnimals;
		}
		else if(catName == "Landmarks")
		{
			displayStickers = StickersLandmarks;
		}
		else if(catName == "Foods")
		{
			displayStickers = StickersFoods;
		}
		else if(catName == "Flowers")
		{
			displayStickers = StickersFlowers;
		}
		else if(catName == "Random")
		{
			randomSticker();
		}

		if(displayStickers != null)
		{
			resetStickerEntries();
			stickerCategoryName.text = catName;
			displayStickerEntries(displayStickers);
		}
	}

	/// <summary>
	/// Required before each redisplay. displayStickerEntries only moves the first entries.Length
	/// buttons, so buttons left over from a longer category would otherwise stay visible.
	/// </summary>
	private void resetStickerEntries()
	{
		Debug.Log("Reseting Entries");
		for(int t=0; t<(stickerPool.Count); t++)
		{
			stickerPool[t].transform.SetParent(stickerPoolContainer);
			stickerPool[t].GetComponent<RectTransform>().localPosition = stickerHidePosition;
		}
		stickerSelectionDisplay.GetComponent<RectTransform>().transform.localPosition = stickerSelectionDisplayPosOrg;
	}

	/// <summary>
	/// Lays the buttons out in two columns, even indices on the left and odd on the right, growing
	/// the scroll content downward row by row.
	/// </summary>
	private void displayStickerEntries(Sprite[] entries)
	{
		Debug.Log("Setting Entries Display");
		GameObject thisSticker;
		RectTransform thisRect;
		float tempX;
		float tempY;
		// Positions are computed in the CanvasScaler's reference units rather than screen pixels.
		Vector2 canvasSize = GameObject.Find("Canvas").GetComponent<CanvasScaler>().referenceResolution;
		Debug.Log("Entries Length : "+entries.Length);
		for(int t=0; t<(entries.Length); t++)
		{

			stickerPool[t].name = "Sticker"+t;
			thisSticker = stickerPool[t];

			thisRect = thisSticker.GetComponent<RectTransform>();

			thisSticker.GetComponent<Image>().sprite = entries[t];
			thisSticker.transform.SetParent(stickerSelectionDisplay);

			// Centres each button in half the canvas width. With a reference width of 1440 and a
			// 300-wide button, (720-300)/2+150 gives 360, so even t sits at -360 and odd t at
			// +360.
			tempX = ((canvasSize.x / 2f) - (thisRect.rect.width))/ 2f + (thisRect.rect.width / 2f);
			if(t % 2 == 0)
			{
				tempX *= -1;
			}
			// t/2 is integer division, so t=0 and 1 share row 0 and t=2 and 3 share row 1. For a
			// 300-wide button, row 0 sits at y=-200 and row 1 at -(200+350)=-550.
			tempY = -((thisRect.rect.width / 2f) + 50 + (thisRect.rect.width+50) * Mathf.Ceil(t/2));
			thisSticker.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(tempX,tempY, 0);
			// The content height tracks the last row. For row 1 above it is 550+200=750, leaving a
			// 50-unit margin below the last button.
			stickerSelectionDisplay.GetComponent<RectTransform>().sizeDelta = new Vector2(1440,Mathf.Abs(tempY) + (thisRect.rect.width / 2f + 50));
			// Moves the content so its top edge lines up with the viewport top, showing the first
			// row.
			stickerSelectionDisplay.GetComponent<RectTransform>().transform.localPosition = new Vector3(0,-stickerSelectionDisplay.GetComponent<RectTransform>().rect.height / 2f,0);

		}
	}

	/// <summary>
	/// Places a sprite on the picture at the centre of stickersOnPic and makes it the target of the
	/// editing buttons. The random flag only controls whether the category item panel is slid out.
	/// </summary>
	public void selectSticker(Sprite tempSprite, bool random)
	{
		selectedSticker = tempSprite;
		// The count of stickers already on the picture picks the next pool entry. At 25, the
		// method returns before any panel changes.
		int numOfSticker = stickersOnPic.childCount;
		if(numOfSticker < MaxStickerPerPic)
		{
			selectedStickerPool[numOfSticker].GetComponent<Image>().sprite = selectedSticker;
			selectedStickerPool[numOfSticker].name = "StickerOnPicID"+(stickersOnPic.childCount+1);
			selectedStickerPool[numOfSticker].transform.SetParent(stickersOnPic);
			selectedStickerObj = selectedStickerPool[numOfSticker].transform;

			selectedStickerObj.localPosition = Vector3.zero;
		}
		else
		{
			return;
		}

		if(random == false)
		{
		panMan.doSlideOut(GameObject.Find("Panel-StickerCategoryItems").transform);
		}
		panMan.doSlideIn(GameObject.Find("Panel-Composite").transform);
		panMan.doSlideIn(GameObject.Find("Panel-StickerManipulate").transform);
	}

	/// <summary>
	/// Picks a category, then a sprite within it, and places it through selectSticker with random
	/// set.
	/// </summary>
	private void randomSticker()
	{
		Sprite[] tempRandomCategory = null;
		// The integer overload excludes the maximum, so this yields 1 to 4, one per category.
		int tempRandom = UnityEngine.Random.Range(1,5);
		if(tempRandom == 1)
		{
			tempRandomCategory = StickersAnimals;
		}
		else if(tempRandom == 2)
		{
			tempRandomCategory = StickersLandmarks;
		}
		else if(tempRandom == 3)
		{
			tempRandomCategory = StickersFoods;
		}
		else if(tempRandom == 4)
		{
			tempRandomCategory = StickersFlowers;
		}

		// The index runs from 0 to Length-1, again because the maximum is excluded.
		tempRandom = UnityEngine.Random.Range(0,tempRandomCategory.Length);
		selectedSticker = tempRandomCategory[tempRandom];
	
		selectSticker(selectedSticker, true);
	}

	//---------------- Editing Sticker -------------------

	public void OnDrag(Transform selfObj)
	{
		// Only the currently selected sticker can be dragged; drags on other placed stickers are
		// ignored.
		if(selfObj != selectedStickerObj)
		{
			return; 
			}
		if(!stickerDragable)
		{
			return;
		}
		Vector3 tempPos = Input.mousePosition;
		// Keeps the sticker's centre at least half its height above the screen bottom; a 200-high
		// sticker stops at y=100.
		if(tempPos.y < selectedStickerObj.GetComponent<RectTransform>().rect.height/2)
		{
			tempPos.y = selectedStickerObj.GetComponent<RectTransform>().rect.height/2;
		}
		selectedStickerObj.position = tempPos;
	}

	/// <summary>
	/// Flips by negating one scale axis; stickerSizeUp and stickerSizeDown keep these signs.
	/// </summary>
	public void stickerFlipHor()
	{
		Vector3 tempLocalScale = selectedStickerObj.GetComponent<RectTransform>().localScale;
		selectedStickerObj.GetComponent<RectTransform>().localScale = new Vector3(-tempLocalScale.x, tempLocalScale.y, tempLocalScale.z);
	}

	public void stickerFlipVert()
	{
		Vector3 tempLocalScale = selectedStickerObj.GetComponent<RectTransform>().localScale;
		selectedStickerObj.GetComponent<RectTransform>().localScale = new Vector3(tempLocalScale.x, -tempLocalScale.y, tempLocalScale.z);
	}

	public void stickerRotateClockwise()
	{
		Vector3 tempRot = selectedStickerObj.GetComponent<RectTransform>().localRotation.eulerAngles;
		// Turns in 45-degree steps about z. Subtracting turns clockwise, because positive z
		// rotation is anticlockwise in Unity's 2D view.
		selectedStickerObj.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(tempRot.x, tempRot.y, tempRot.z - 45));
	}

	public void stickerRotateAntiClockwise()
	{
		Vector3 tempRot = selectedStickerObj.GetComponent<RectTransform>().localRotation.eulerAngles;
		selectedStickerObj.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(tempRot.x, tempRot.y, tempRot.z + 45));
	}

	public void stickerSizeUp()
	{
		Vector3 tempScale = selectedStickerObj.GetComponent<RectTransform>().localScale;
		// The z component holds the unsigned size, since x and y may be negative after a flip.
		float tempSize = tempScale.z;
		// The check comes before the 0.1 step, so the size can end about one step past the limit
		// checked. Starting from 1.0 with x flipped, the scale becomes (-1.1, 1.1, 1.1).
		if(tempSize < stickerScaleMax)
		{
			tempSize += 0.1f;
			float tempX;
			float tempY;
			if(tempScale.x < 0)
			{
				tempX = -tempSize;
			}
			else
			{
				tempX = tempSize;
			}
			if(tempScale.y < 0)
			{
				tempY = -tempSize;
			}
			else
			{
				tempY = tempSize;
			}
			selectedStickerObj.GetComponent<RectTransform>().localScale = new Vector3(tempX, tempY, tempSize);
		}
	}

	/// <summary>
	/// Mirrors stickerSizeUp, stepping down by 0.1 while the size is above stickerScaleMin and
	/// keeping each flip sign.
	/// </summary>
	public void stickerSizeDown()
	{
		Vector3 tempScale = selectedStickerObj.GetComponent<RectTransform>().localScale;
		float tempSize = tempScale.z;
		if(tempSize > stickerScaleMin)
		{
			tempSize -= 0.1f;
			float tempX;
			float tempY;
			if(tempScale.x < 0)
			{
				tempX = -tempSize;
			}
			else
			{
				tempX = tempSize;
			}
			if(tempScale.y < 0)
			{
				tempY = -tempSize;
			}
			else
			{
				tempY = tempSize;
			}
			selectedStickerObj.GetComponent<RectTransform>().localScale = new Vector3(tempX, tempY, tempSize);
		}
	}

	/// <summary>
	/// Returns the selected sticker to the pool container, hidden and off-screen, so it no longer
	/// counts toward stickersOnPic.childCount.
	/// </summary>
	public void stickerCancel()
	{
		selectedStickerObj.GetComponent<Image>().sprite = stickerInvisi;
		selectedStickerObj.localPosition = selectedStickerHidePosition;
		selectedStickerObj.SetParent(selectedStickerPoolContainer);
	}


	//------------------ Stamp ------------------------
	public void selectStamp(Image buttonImage)
	{
		// The stamp copies whatever sprite the pressed button shows.
		stampImage.sprite = buttonImage.sprite;
		panMan.doSlideOut(GameObject.Find("Panel-StampSelect").transform);
		panMan.doSlideIn(GameObject.Find("Panel-WishInput").transform);
	}
	//---------------------- Screenshot & Uploader ----------------------
	
	public void scheduleScreenShot()
	{
		// Invoke looks the method up by name, so renaming prepareScreenShot breaks this call; the
		// one-second delay runs before capture starts.
		Invoke("prepareScreenShot",1);
	}
	
	private void prepareScreenShot()
	{
		// The time has second precision, so two captures within one second get the same name and
		// the second write replaces the first file.
		dateTime = DateTime.Now.ToString(datetimeFormat);
		string ssTitle = appName+dateTime+".jpg";
		ssDateTime = dateTime;
		if(!Directory.Exists("/sdcard/Pictures/"))
		{
			Directory.CreateDirectory("/sdcard/Pictures/");
		}
		string ssImagePath = "/sdcard/Pictures/"+ssTitle;
		StartCoroutine(takeScreenshot(ssImagePath, ssTitle));
		
	}
	
	/// <summary>
	/// The name and path are passed in, but the same values are copied into fields for doUpload and
	/// shareClicked.
	/// </summary>
	IEnumerator takeScreenshot(string imagePath, string screenshotName)
	{
		// ReadPixels must wait for the end of the frame so the whole UI has been rendered into the
		// buffer it reads.
		yield return new WaitForEndOfFrame();
		Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		texture.ReadPixels(new Rect(0,0,Screen.width,Screen.height), 0, 0);
		texture.Apply();
		ssTexture = texture;
		// Waits one frame before encoding, splitting the work across frames.
		yield return 0;
		
		byte[] bytes = texture.EncodeToJPG();
		ssImageData = bytes;
		File.WriteAllBytes(imagePath, bytes);
		// The encoded bytes stay in ssImageData for the upload, so the texture can be freed here.
		DestroyImmediate(texture);
		bytes = null;
		updateGallery(imagePath);
		// Set before doUpload starts, because the coroutine builds its form from these fields
		// immediately on StartCoroutine, before its first yield.
		ssName = screenshotName;
		ssPath = imagePath;
		
		StartCoroutine(doUpload());
		panMan.imageFlash(flashImage);
		GetComponent<AudioSource>().Play();
		
	}
	
	
	private void updateGallery(string imagePath)
	{
		AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
		AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
		intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_MEDIA_SCANNER_SCAN_FILE"));
		AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
		AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);
		intentObject.Call<AndroidJavaObject>("setData", uriObject);
		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		currentActivity.Call("sendBroadcast", intentObject);
		// Releases each Java reference created above once the broadcast is sent.
		currentActivity.Dispose();
		unity.Dispose();
		uriObject.Dispose();
		uriClass.Dispose();
		intentObject.Dispose();
		intentClass.Dispose();
	}
	
	//========================== Data Submission ==============================
	IEnumerator doUpload()
	{
		// Builds a multipart form holding the JPEG plus the text fields. Inputs are read at the
		// moment of upload, so reset must not run before this.
		WWWForm form = new WWWForm();
		form.AddBinaryData("file", ssImageData, ssName, "image/jpeg");
		form.AddField("ImageName", ssName);
		// GameObject.Find returns null if an input object is inactive or renamed, and the
		// GetComponent call here would then throw.
		form.AddField("Wish", GameObject.Find("WishInput").GetComponent<InputField>().text);
		form.AddField("Name", GameObject.Find("NameInput").GetComponent<InputField>().text);
        form.AddField("Birthday", string.Empty);
        form.AddField("Gender", string.Empty);
		form.AddField("Contact", GameObject.Find("ContactInput").GetComponent<InputField>().text);
		form.AddField("Email", GameObject.Find("EmailInput").GetComponent<InputField>().text);
		form.AddField("Address", string.Empty);
		form.AddField("Feedback", string.Empty);
        form.AddField("AgreeCommunity", string.Empty);
        form.AddField("AgreeLILY", string.Empty);
		form.AddField("AppName", appName);
		form.AddField("ImageDateTime", ssDateTime);
		form.AddField("DeviceModel", SystemInfo.deviceModel);
		form.AddField("DeviceOS", SystemInfo.operatingSystem);
		form.AddField("DeviceIdentifier", SystemInfo.deviceUniqueIdentifier);
		form.AddField("Remarks", string.Empty);
		WWW www = new WWW(submitURL, form);
		// Waits for the request to finish. Whether it failed or succeeded, the result is only
		// logged and the end panel is shown.
		yield return www;
		if(www.error != null)
		{
			Debug.Log(www.error);
		}
		else
		{
			Debug.Log("Image Uploaded and Data Submited!");
		}
		form = null;
		www.Dispose();
		www = null;
		panMan.doSlideIn(GameObject.Find("Panel-End").transform);
		
	}
	
	//============================== Share Picture =========================
	public void shareClicked()
	{
		// Shares the saved file at ssPath, so it depends on a capture having completed since the
		// last reset.
		EtceteraAndroid.shareWithNativeShareIntent(GameObject.Find("WishInput").GetComponent<InputField>().text, "Happy SG50 !", "Share Your PHOTO+", ssPath);
	}
	
	//============================== Reset Data =============================
	public void clearSticker()
	{
		// Unlike stickerCancel, this keeps the sticker on the picture, invisible and recentred, so
		// it still counts toward the 25-sticker limit.
		selectedSticker = null;
		selectedStickerObj.GetComponent<Image>().sprite = stickerInvisi;
		selectedStickerObj.localPosition = Vector3.zero;
	}
	
	/// <summary>
	/// Clears the capture fields, pool placements, photo, stamp and text inputs so a new photo can
	/// be started.
	/// </summary>
	public void reset()
	{
		ssTexture = null;
		ssImageData = null;
		ssName = null;
		ssPath = null;
		ssDateTime = null;
		
		// SetParent moves child 0 out of stickersOnPic, so the count drops by one each pass and
		// the loop ends.
		while(stickersOnPic.childCount > 0)
		{
			stickersOnPic.GetChild(0).localPosition = selectedStickerHidePosition;
			stickersOnPic.GetChild(0).SetParent(selectedStickerPoolContainer);
		}
		
		selectedImageObj.GetComponent<RawImage>().texture = null;
		selectedSticker = null;
		// Afterwards the editing buttons have no target until selectSticker runs again.
		selectedStickerObj = null;
		stampImage.sprite = defaultStamp;
		GameObject.Find("WishInput").GetComponent<InputField>().text = string.Empty;
		GameObject.Find("NameInput").GetComponent<InputField>().text = string.Empty;
        GameObject.Find("ContactInput").GetComponent<InputField>().text = string.Empty;
        GameObject.Find("EmailInput").GetComponent<InputField>().text = string.Empty;

        // Frees assets no longer referenced, such as the photo texture released above.
        Resources.UnloadUnusedAssets();
		
	}
}
