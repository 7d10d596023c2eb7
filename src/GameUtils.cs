/*
 * Shared static helpers and global state for the puzzle game. LoadObject polls a native plugin for
 * asynchronously loaded content. initializeApplication configures orientation, texture quality,
 * sound settings and localization once at startup. The remaining helpers format counts, map grid
 * sizes, pick per-device values, unpack colors and order puzzle pieces. The public static fields
 * hold the current picture, save, size and navigation flags that screens read and write; isIphone,
 * isRetinaQuality and app_localization only hold real values after initializeApplication has run,
 * and L.textArabianFixed reads app_localization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TALNOZOLogs = TALNOZOCore.Logs;

public static class GameUtils {
    /// <summary>
    /// Wraps one pending native load handle: load() starts tracking, update() must be called
    /// repeatedly to poll, and loaded, content and stamp reflect the most recent poll.
    /// </summary>
    public class LoadObject {
        public bool loaded {
            get {
                return _loaded;
            }
        }

        /// <summary>
        /// Stays true as long as a handle is held, even after content has arrived; only cancel()
        /// clears it.
        /// </summary>
        public bool loading {
            get {
                return _lo != IntPtr.Zero;
            }
        }

        public IntPtr content {
            get {
                return _content;
            }
        }

        public int stamp {
            get {
                return _stamp;
            }
        }

        public LoadObject() {
        }

        /// <summary>
        /// Leaves content and stamp at their previous values until a later update() succeeds.
        /// </summary>
        public void load(IntPtr lo) {
            _lo = lo;
            _loaded = false;
        }

        public void cancel() {
            _lo = IntPtr.Zero;
            _loaded = false;
            _content = IntPtr.Zero;
            _stamp = 0;
        }

        /// <summary>
        /// loaded is reset on every poll. With a handle it becomes true only when the plugin
        /// reports a state and fills content and stamp by ref. Without a handle, for example after
        /// cancel(), it reports loaded with zero content and stamp.
        /// </summary>
        public void update() {
            _loaded = false;
            if (_lo != IntPtr.Zero) {
                if (TALNOZOPlugin.talnozoContentState(_lo, ref _content, ref _stamp)) {
                    _loaded = true;
                }
            } else {
                _loaded = true;
                _content = IntPtr.Zero;
                _stamp = 0;
            }
        }

        private bool _loaded = false;
        private int _stamp = 0;
        private IntPtr _lo = IntPtr.Zero;
        private IntPtr _content = IntPtr.Zero;
    }

	/// <summary>
	/// Each value is the side length minus one (for example _6x6 = 5). gameSizeValues maps every
	/// case to its dimensions explicitly rather than by arithmetic.
	/// </summary>
	public enum GameSize {
		_3x3 = 2,
		_4x4 = 3,
		_5x5 = 4,
		_6x6 = 5,
		_7x7 = 6,
		_8x8 = 7,
		_9x9 = 8,
		_10x10 = 9,
		_11x11 = 10,
		_12x12 = 11,
		_13x13 = 12,
		_14x14 = 13,
		_15x15 = 14,
		_16x16 = 15,
		_17x17 = 16,
		_18x18 = 17,
		_19x19 = 18,
		_20x20 = 19,
	}

    public static readonly GSSceneIdentifier sceneMain = new GSSceneIdentifier("2_MainScene");
    public static readonly GSSceneIdentifier sceneGame = new GSSceneIdentifier("3_GameScene");
    
    /// <summary>
    /// For example, 1500 gives "+1 500".
    /// </summary>
    public static string creditsString(int credits) {
      return string.Format("+{0}", countString(credits));
    }
    
    /// <summary>
    /// Builds the digits right to left and inserts a space before every fourth digit. For 1234,
    /// digits 4, 3 and 2 take steps 1 to 3; digit 1 reaches step 4, resets to 1 and is prefixed
    /// with a space, giving "1 234".
    /// </summary>
    public static string countString(int count) {
		if (count == 0) {
			return "0";
		}
		string s = string.Empty;
		int step = 0;
		while (count != 0) {
			if (++step >= 4) {
				step = 1;
				s = " " + s;
			}
			s = (count % 10) + s;
			count /= 10;
		}
		return s;
    }
    
    /// <summary>
    /// Width runs from a minimum at progress 0 to maxDimension at 1, and the height is kept. The
    /// minimum is the left plus right borders times the picture width, times 100 and 1.25.
    /// Mathf.Lerp clamps progress to the range 0 to 1.
    /// </summary>
    public static void setSliceProgress(tk2dSlicedSprite slicedSprite, float progress, float maxDimension) {
    	float minDimension = (slicedSprite.borderLeft + slicedSprite.borderRight) * slicedSprite.pictureSize().x * 100.0f * 1.25f;
    	slicedSprite.dimensions = new Vector2(Mathf.Lerp(minDimension, maxDimension, progress), slicedSprite.dimensions.y);
    }
    
    public static int activePictureId = -1;
    public static int activeSaveId = -1;
    public static TALNOZOPlugin.PictureType activePictureType = TALNOZOPlugin.PictureType.Pack;
    public static GameUtils.GameSize activeGameSize = GameSize._6x6;
    public static bool activeRotation = true;
    public static NextPictures activeNextPictures = null;
    public static string iconSelfLoadTexture = null;
    public static string gameSelfLoadTexture = null;
    public static bool isRetinaQuality = true;
    public static string app_localization = string.Empty;
    public static string loadingSelectPackDailyPicture = null;
    public static int loadingSelectPackPacklId = -1;
    public static bool loadingSelectPackOwn = false;
    public static int loadingStorePackId = -1;
    public static bool loadingHomeAchievements = false;
    public static bool canProcessPlacementStore = false;
    public static bool canProcessPlacementSelectPackFromHome = false;
    public static bool canProcessPlacementSelectPackFromStore = false;
    public static bool canProcessPlacementSelectPackFromGame = false;
    public static bool canProcessPlacementOnStart = false;
    public static bool canProcessPlacementInProgressFromGame = false;
    public static readonly bool allowFreeAspect = true;
    public static float PT = 0.02f;

    /// <summary>
    /// Makes repeated initializeApplication calls return immediately.
    /// </summary>
    private static bool _initializeApplicationDone = false;
    public static bool isIphone = false;
    public static bool isIphoneX = false;
    public static bool isIphoneSE = false;
    private static List<string> _xDevises = new List<string>() { "iPhone10,3", "iPhone10,6", "iPhone11,8", "iPhone11,2", "iPhone11,4", "iPhone11,6" };

    /// <summary>
    /// Device detection runs first because isIphone drives both the orientation setup and the
    /// texture bank choice below.
    /// </summary>
    public static void initializeApplication() {
        if (_initializeApplicationDone) {
            return;
        }
    
        isIphone = GetDeviceType() == "phone";
        isIphoneX = ScreenUtils.DeviceType == ScreenUtils.TypeOfMobileDevice.LongPhone;
        _initializeApplicationDone = true;
        
        // On phones, autorotation is limited to portrait and portrait upside down. The orientation
        // is then set to landscape, then portrait, and finally handed back to AutoRotation.
        if (allowFreeAspect && isIphone) {
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Screen.orientation = ScreenOrientation.Portrait;
            Screen.orientation = ScreenOrientation.AutoRotation;
        }
        
        TALNOZOPlugin.talnozoInitializeApplication();
        Application.targetFrameRate = 60;
        GSButton.defaultButtonClickSound = "tap";
        
        // choose texture bank
        {
            bool has42 = false;
            // The plugin returns the maximum texture size and also fills has42 by ref.
            int maxSize = TALNOZOPlugin.talnozoGetMaxTextureSize(ref has42);
            string bankName = null;
            // Phones always get the t4096 bank. Other devices get it only when the size is at
            // least 4096 and has42 is set.
            if ((maxSize >= 4096 && has42) || isIphone) {
                bankName = "t4096";
                isRetinaQuality = true;
            } else {
                bankName = "t2048";
                isRetinaQuality = false;
            }
            // The counter tracks the position in QualitySettings.names. If no quality level has
            // the bank's name, the current level is kept.
            int qualitySettingIndex = -1;
            foreach (string name in QualitySettings.names) {
                ++qualitySettingIndex;
                if (name == bankName) {
                    QualitySettings.SetQualityLevel(qualitySettingIndex, true);
                    break;
                }
            }
        }
        
        // setup application settings
        GSUtils.enableMusic = TALNOZOPlugin.talnozoSettingsGetBool("enable_music", true);
        GSUtils.enableSounds = TALNOZOPlugin.talnozoSettingsGetBool("enable_sounds", true);
        // Any exception from the Java lookup falls back to "en". Right-to-left layout is switched
        // on only for "ar".
        try {
            app_localization = AndroidLocalizedJava.instance.GetLocalizedJava("app_localization");
        } catch (Exception e) {
            Console.WriteLine(e);
            app_localization = "en";
        }
        GSUtils.rightToLeft = app_localization == "ar";
        AdsManagerOld.adsRemoved = TALNOZOPlugin.talnozoSettingsGetBool("ads_removed", false);
    }

    private static bool _applicationEntered = false;
    
    /// <summary>
    /// Notifies the plugin at most once per process, however often this is called.
    /// </summary>
    public static void applicationEntered() {
        if (!_applicationEntered) {
            _applicationEntered = true;
            TALNOZOPlugin.talnozoAppEntered();
        }
    }
    
    /// <summary>
    /// Projects the ray from the box centre through p onto the box edge. The edge is chosen by
    /// whether the horizontal or vertical offset from the centre is larger. The returned point is
    /// relative to the centre, and lerp is p's offset divided by that edge's offset along the
    /// chosen axis. Example: box (0,0)-(4,2), p (3,1.5), centre (2,1). The offsets are 1 and 0.5,
    /// so the right edge is chosen, lerp = 1/2 = 0.5, and the result is (2,1).
    /// </summary>
    public static Vector2 intersectBox(Vector2 box0, Vector2 box1, Vector2 p, out float lerp) {
        Vector2 c = Vector2.Lerp(box0, box1, 0.5f);
        if (p.x > c.x) {
            if (p.y > c.y) {
                if (p.y - c.y < p.x - c.x) {
                    p -= c; box1 -= c;
                    lerp = p.x / box1.x;
                    return new Vector2(box1.x, (p.y / p.x) * box1.x);
                } else {
                    p -= c; box1 -= c;
                    lerp = p.y / box1.y;
                    return new Vector2((p.x / p.y) * box1.y, box1.y);
                }
            } else {
                if (c.y - p.y < p.x - c.x) {
                    p -= c; box1 -= c;
                    lerp = p.x / box1.x;
                    return new Vector2(box1.x, (p.y / p.x) * box1.x);
                } else {
                    p -= c; box0 -= c;
                    lerp = p.y / box0.y;
                    return new Vector2(p.x / p.y * box0.y, box0.y);
                }
            }
        } else {
            if (p.y > c.y) {
                if (p.y - c.y < c.x - p.x) {
                    p -= c; box0 -= c;
                    lerp = p.x / box0.x;
                    return new Vector2(box0.x, (p.y / p.x) * box0.x);
                } else {
                    p -= c; box1 -= c;
                    lerp = p.y / box1.y;
                    return new Vector2((p.x / p.y) * box1.y, box1.y);
                }
            } else {
                if (c.y - p.y < c.x - p.x) {
                    p -= c; box0 -= c;
                    lerp = p.x / box0.x;
                    return new Vector2(box0.x, (p.y / p.x) * box0.x);
                } else {
                    p -= c; box0 -= c;
                    lerp = p.y / box0.y;
                    return new Vector2((p.x / p.y) * box0.y, box0.y);
                }
            }
        }
    }

    /// <summary>
    /// Queries a static method on an Android Java helper class; initializeApplication compares the
    /// result with "phone". The using block disposes the Java class handle.
    /// </summary>
    public static string GetDeviceType() {
        using (AndroidJavaClass helperClass = new AndroidJavaClass("com.calrorex.puzzles.Helper"))
        {
            return helperClass.CallStatic<string>("GetDeviceTypeStatic");
        }
    }

	/// <summary>
	/// Sets a square grid side and a capacity: 1 for 3x3, 2 from 4x4 to 9x9, and 3 from 10x10 to
	/// 20x20. Any other value leaves all three refs unchanged.
	/// </summary>
	public static void gameSizeValues(GameSize size, ref int xGrid, ref int yGrid, ref int capacity) {
		switch (size) {
		case GameSize._3x3: {
			xGrid = yGrid = 3;
			capacity = 1;
		} break;
		case GameSize._4x4: {
			xGrid = yGrid = 4;
			capacity = 2;
		} break;
		case GameSize._5x5: {
			xGrid = yGrid = 5;
			capacity = 2;
		} break;
		case GameSize._6x6: {
			xGrid = yGrid = 6;
			capacity = 2;
		} break;
		case GameSize._7x7: {
			xGrid = yGrid = 7;
			capacity = 2;
		} break;
		case GameSize._8x8: {
			xGrid = yGrid = 8;
			capacity = 2;
		} break;
		case GameSize._9x9: {
			xGrid = yGrid = 9;
			capacity = 2;
		} break;
		case GameSize._10x10: {
			xGrid = yGrid = 10;
			capacity = 3;
		} break;
		case GameSize._11x11: {
			xGrid = yGrid = 11;
			capacity = 3;
		} break;
		case GameSize._12x12: {
			xGrid = yGrid = 12;
			capacity = 3;
		} break;
		case GameSize._13x13: {
			xGrid = yGrid = 13;
			capacity = 3;
		} break;
		case GameSize._14x14: {
			xGrid = yGrid = 14;
			capacity = 3;
		} break;
		case GameSize._15x15: {
			xGrid = yGrid = 15;
			capacity = 3;
		} break;
		case GameSize._16x16: {
			xGrid = yGrid = 16;
			capacity = 3;
		} break;
		case GameSize._17x17: {
			xGrid = yGrid = 17;
			capacity = 3;
		} break;
		case GameSize._18x18: {
			xGrid = yGrid = 18;
			capacity = 3;
		} break;
		case GameSize._19x19: {
			xGrid = yGrid = 19;
			capacity = 3;
		} break;
		case GameSize._20x20: {
			xGrid = yGrid = 20;
			capacity = 3;
		} break;
		}
	}
	
	/// <summary>
	/// Formats through the text mesh, then cuts at the limitLines-th newline. That newline and the
	/// four characters before it are dropped and "..." is appended. With limit 2,
	/// "abcdef\nghijkl\nmn" has its second newline at index 13 and becomes "abcdef\ngh...". Text
	/// with fewer newlines is returned formatted but uncut.
	/// </summary>
	public static string getTextLimitLines(tk2dTextMesh textMesh, string text, int limitLines) {
		text = textMesh.FormatText(text);
		int lineCount = 0;
		for (int i = 0; i < text.Length; ++i) {
		    if (text[i] == '\n') {
		        ++lineCount;
		        if (lineCount >= limitLines) {
			        if (i >= 4) {
			            text = text.Substring(0, i - 4) + "...";
			        } else {
			            text = "...";
			        }
		            break;
		        }
		    }
		}
		return text;
	}

    /// <summary>
    /// Phones and unknown devices get phone, which is default(T) when omitted. Standard and
    /// 10.5-inch pads share port and land, 12.9-inch pads use the pro values, and any other value
    /// falls back to land.
    /// </summary>
    public static T device<T>(T land, T port, T pro_land, T pro_port, T phone = default(T)) {
        switch (GSUtils.deviceValueType()) {
        case GSLayoutV2.DeviceValueType.unknown: return phone;
        case GSLayoutV2.DeviceValueType.PhonePortrait: return phone;
        case GSLayoutV2.DeviceValueType.PhoneLandscape: return phone;
        case GSLayoutV2.DeviceValueType.PadPortrait: return port;
        case GSLayoutV2.DeviceValueType.PadPro105Portrait: return port;
        case GSLayoutV2.DeviceValueType.PadLandscape: return land;
        case GSLayoutV2.DeviceValueType.PadPro105Landscape: return land;

        case GSLayoutV2.DeviceValueType.PadPro129Portrait: return pro_port;

        case GSLayoutV2.DeviceValueType.PadPro129Landscape: return pro_land;

        // invalid
        default: return land;

        }

        
    }

    /// <summary>
    /// Only the phone types return phone; every other value, including unknown, returns pad.
    /// </summary>
    public static T device<T>(T pad, T phone) {
        switch (GSUtils.deviceValueType()) {
        case GSLayoutV2.DeviceValueType.unknown: return pad;
        case GSLayoutV2.DeviceValueType.PhonePortrait: return phone;
        case GSLayoutV2.DeviceValueType.PhoneLandscape: return phone;
        case GSLayoutV2.DeviceValueType.PadPortrait:
        case GSLayoutV2.DeviceValueType.PadLandscape:
        case GSLayoutV2.DeviceValueType.PadPro129Portrait:
        case GSLayoutV2.DeviceValueType.PadPro105Portrait:
        case GSLayoutV2.DeviceValueType.PadPro129Landscape:
        case GSLayoutV2.DeviceValueType.PadPro105Landscape:
            return pad;
        }
        return pad;
    }

    public static Color colora(Color c, float a) {
        // Color is a struct, so the caller's value is unaffected.
        c.a = a;
        return c;
    }
    
    /// <summary>
    /// Reads red, green and blue from bits 16, 8 and 0. The top byte is an inverted alpha:
    /// 0x00FF0000 is opaque red, and a top byte of 0xFF gives alpha 0.
    /// </summary>
    public static Color color(int icolor) {
        return new Color(((icolor >> 16) & 255) / 255.0f, ((icolor >> 8) & 255) / 255.0f, ((icolor >> 0) & 255) / 255.0f, 1.0f - ((icolor >> 24) & 255) / 255.0f);
    }
    
    /// <summary>
    /// Copies every element, then lazily yields them in a random order without repeats. The
    /// plugin's random value indexes the remaining list, and the last element is taken without
    /// calling the plugin. Each enumeration produces a fresh order.
    /// </summary>
    public static IEnumerable<GameScreen.PuzzleElement> elementsRandom(GameScreen.PuzzleElement[,] elements) {
        List<GameScreen.PuzzleElement> buffElements = new List<GameScreen.PuzzleElement>();
        foreach (GameScreen.PuzzleElement element in elements) { buffElements.Add(element); }
        while (buffElements.Count > 0) {
		    int index = (buffElements.Count == 1) ? 0 : TALNOZOPlugin.talnozoRandom(buffElements.Count);
		    yield return buffElements[index];
            buffElements.RemoveAt(index);
        }
    }

    /// <summary>
    /// Flattens the grid row by row, then sorts by group_id in descending order. List.Sort is not
    /// stable, so elements sharing a group_id may come out in any order.
    /// </summary>
    public static IEnumerable<GameScreen.PuzzleElement> elementsDeckSorted(GameScreen.PuzzleElement[,] elements) {
        List<GameScreen.PuzzleElement> buffElements = new List<GameScreen.PuzzleElement>();
        for (int i = 0; i < elements.GetLength(0); i++) {
            for (int j = 0; j < elements.GetLength(1); j++) {
                buffElements.Add(elements[i, j]);
            }
        }
        buffElements.Sort((GameScreen.PuzzleElement a, GameScreen.PuzzleElement b) => {return b.group_id.CompareTo(a.group_id);});
        return buffElements;
    }
}
