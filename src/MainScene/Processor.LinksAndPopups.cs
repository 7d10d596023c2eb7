/*
 * Handles the main scene's per-frame work, its pending deep links and its callbacks from the popup
 * manager. Update acts on at most one pending link per frame, and only while no scene load is
 * running and an auto-closeable popup is active. It closes popups, switches tabs, starts content
 * loads and presents the matching view or settings popup. LateUpdate saves the scroll offsets of
 * the visible lists around a popup-manager re-layout and restores them afterwards.
 * PopupAfterReTransform resizes the layouts, reloads the picture, collection and save data, and
 * rebuilds every list. The popup callbacks report the active screen name and keep the status bar
 * and dependent popups in step.
 */
using System.Collections.Generic;
using System.Linq;
using CalroRex;
using CalroRex.EasyStore;
using UnityEngine;

namespace MainScene
{
	public partial class Processor : MonoBehaviour,
		GSSceneLoader.IHandler,
		GSButton.IHandler,
		GSScrollCtrl.IHandler,
		ViewController.IHandler,
		AdsManagerOld.IHandler,
		GSPopupManager.IHandler
	{
		private void Update()
		{
			// Pending loads are processed and the banner is checked before any links, on every
			// frame.
			_processLoadings();
			CheckBanner(isAndroid: false);

			// Links are skipped while a scene is ending or loading, and unless an auto-closeable
			// popup is active. The else-if chain handles at most one link per frame, in this fixed
			// priority order, so any other pending links wait for later frames.
			if (!GSSceneLoader.isEndingOrLoading && _isActiveAutoCloseablePopup())
			{
				// Each branch tests its link with the false argument first. The call with true is
				// the one whose result is used as the id or category.
				if (TALNOZOPlugin.talnozoLinkGet("discover", false) != 0)
				{
					_autoClosePopups();
					TALNOZOPlugin.talnozoLinkGet("discover", true);

					_vcDiscover.DismissAll();
					_loMain.load(TALNOZOPlugin.talnozoContentLoadMain());
					_onClickTabButton(_tbtnDiscover.button);
				}
				else if (TALNOZOPlugin.talnozoLinkGet("daily", false) != 0)
				{
					_autoClosePopups();
					TALNOZOPlugin.talnozoLinkGet("daily", true);

					_vcDailyContent.DismissAll();
					_loMain.load(TALNOZOPlugin.talnozoContentLoadMain());

					// Phones reach the daily content through the LoadDaily coroutine. Other
					// devices just select the daily tab.
					if (_isPhone)
					{
						StartCoroutine(LoadDaily());
					}
					else
					{
						_onClickTabButton(_tbtnDaily.button);
					}
				}
				else if (TALNOZOPlugin.talnozoLinkGet("mypuzzles", false) != 0)
				{
					_autoClosePopups();
					TALNOZOPlugin.talnozoLinkGet("mypuzzles", true);

					_vcMyPuzzles.DismissAll();
					_onClickTabButton(_tbtnMyPuzzles.button);
					_onClickTabMyPuzzlesButton(_tbtnMyPuzzles_MyPuzzles);
				}
				else if (TALNOZOPlugin.talnozoLinkGet("inprogress", false) != 0)
				{
					_autoClosePopups();
					TALNOZOPlugin.talnozoLinkGet("inprogress", true);

					_vcMyPuzzles.DismissAll();
					_onClickTabButton(_tbtnMyPuzzles.button);
					_onClickTabMyPuzzlesButton(_tbtnMyPuzzles_InProgress);
				}
				else if (TALNOZOPlugin.talnozoLinkGet("collection-game", false) != 0)
				{
					_autoClosePopups();
					// The value from the link is matched against collection_id in the locally
					// known collections. If nothing matches, the Collections sub-tab still opens
					// but no collection view is presented.
					var idCollection = TALNOZOPlugin.talnozoLinkGet("collection-game", true);

					_vcMyPuzzles.DismissAll();
					_onClickTabButton(_tbtnMyPuzzles.button);
					_onClickTabMyPuzzlesButton(_tbtnMyPuzzles_Collections);

					for (int i = 0; i < _collections.collections.Count; i++)
					{
						var coll = _collections.collections[i];

						if (coll.collection_id == idCollection)
						{
							_activeCollection = coll;
							_isActiveCollectionCategory = false;
							_buildCollection(false, false);

							_vcMyPuzzles.TopPresentingViewController().Present(_vcCollection);

							_screenNameForTimeEvent(_popupManager.commonHandler, _vcCollection);

							// The collection view is shown at once, and the download starts only
							// if the collection is not on the device yet.
							if (!_activeCollection.isDownloaded)
							{
								TALNOZOPlugin.talnozoCollectionDownload(_activeCollection.collection_id);
							}

							break;
						}
					}

				}
				else if (TALNOZOPlugin.talnozoLinkGet("collection", false) != 0)
				{
					_autoClosePopups();
					// Store collection link: the collection is loaded by id instead of being
					// looked up locally. That is why _activeCollection is nulled and the header
					// and title are cleared before the view is built.
					var idCollection = TALNOZOPlugin.talnozoLinkGet("collection", true);

					_vcDiscover.DismissAll();
					_loMain.load(TALNOZOPlugin.talnozoContentLoadMain());
					_onClickTabButton(_tbtnDiscover.button);

					_activeCollectionId = idCollection;
					_loCollection.load(TALNOZOPlugin.talnozoContentLoadCollection(_activeCollectionId));

					_collectionHeader.reset();
					_vcCollection.SetTitle(string.Empty, false);
					_activeCollection = null;

					_isActiveCollectionCategory = false;
					_buildCollection(false, false);

					_vcDiscover.TopPresentingViewController().Present(_vcCollection);

					_screenNameForTimeEvent(_popupManager.commonHandler, _vcCollection);

					// The preview event and the later purchase source are both tagged "deeplink"
					// so that purchases can be traced back to this entry point.
					TALNOZOEvent
						.create("store_collection_preview")
						.param("id", _activeCollectionId)
						.param("from", "deeplink")
						.log();

					TALNOZOEvent.talnozoEventSet_store_collection_purchase_from("deeplink");

				}
				else if (TALNOZOPlugin.talnozoLinkGet("category", false) != 0)
				{
					_autoClosePopups();
					var category = TALNOZOPlugin.talnozoLinkGet("category", true);

					_activeCategory = category;
					_onClickTabButton(_tbtnCategories.button);

					// Marks the matching category item in the list as selected and every other one
					// as not. Items without a game object are skipped. An item is selected when
					// its button's "category" value, defaulting to 0, equals the linked category.
					foreach (var item in _scrollCategories.items)
					{
						if (item.gobj == null)
						{
							continue;
						}

						var button = item.gobj.GetComponent<GSButton>();

						if (button != null)
						{
							var selected = button.valueofs("category", 0) == _activeCategory;
							item.gobj.GetComponent<CategoryItem>().cmSelected.gameObject.SetActive(selected);
						}
					}

					_vcCategoryContent.SetTitle(string.Empty, false);
					_vcCategoryContent.DismissAll();

					_loCategory.load(TALNOZOPlugin.talnozoContentLoadCategory(category));
					// Loadings are processed a second time so that the category load started just
					// above is handled in this frame.
					_processLoadings();
				}
				else if (TALNOZOPlugin.talnozoLinkGet("picture", false) != 0)
				{
					_autoClosePopups();

					// The game-settings popup and the inner subscription popup get the same setup:
					// no temporary texture, a wait on the picture, a "deeplink" NextPictures and
					// no in-app item. Either one can then be shown by OpenSettingsPopup.
					var idPicture = TALNOZOPlugin.talnozoLinkGet("picture", true);
					TALNOZOPlugin.talnozoSPictureDownload(idPicture, null);

					_popupGameSettings.setTempTexture(null);
					_popupGameSettings.waitSPicture(idPicture, true, false);
					_popupGameSettings.nextPictures = new NextPictures(null, 0, null, 0, "deeplink");
					_popupGameSettings.inapp = null;

					_subPopup.setTempTexture(null);
					_subPopup.waitSPicture(idPicture, true, false);
					_subPopup.nextPictures = new NextPictures(null, 0, null, 0, "deeplink");
					_subPopup.inapp = null;

					OpenSettingsPopup(_popupGameSettings.inapp);
				}
				else if (TALNOZOPlugin.talnozoLinkGet("daily-picture", false) != 0)
				{
					_autoClosePopups();

					// Works like the picture link, but it first opens the daily tab with an empty
					// title and hides the today button. The wait flags are reversed, and
					// NextPictures gets "daily" and 1.
					var idPicture = TALNOZOPlugin.talnozoLinkGet("daily-picture", true);

					_vcDailyContent.SetTitle(string.Empty, false);
					_tbtnDailyToday.gameObject.SetActive(false);
					_vcDailyContent.SetTitleLineVisible(true);
					_vcDailyContent.DismissAll();

					_loMain.load(TALNOZOPlugin.talnozoContentLoadMain());
					_onClickTabButton(_tbtnDaily.button);

					TALNOZOPlugin.talnozoSPictureDownload(idPicture, null);

					_popupGameSettings.setTempTexture(null);
					_popupGameSettings.waitSPicture(idPicture, false, true);
					_popupGameSettings.nextPictures = new NextPictures("daily", 1, null, 0, "deeplink");
					_popupGameSettings.inapp = null;

					_subPopup.setTempTexture(null);
					_subPopup.waitSPicture(idPicture, false, true);
					_subPopup.nextPictures = new NextPictures("daily", 1, null, 0, "deeplink");
					_subPopup.inapp = null;

					OpenSettingsPopup(_popupGameSettings.inapp);
				}
			}

			// Tab controls and both collection headers are refreshed on every frame, whether or
			// not a link was handled.
			_myPuzzles_tabsCtrl.UpdateTabControls();

			_updateCollectionHeader(_collectionCategoryHeader, _vcCategoryCollection);
			_updateCollectionHeader(_collectionHeader, _vcCollection);
		}

		/// <summary>
		/// Once the header sprite has loaded, this turns the title and the view's back colour
		/// white. The colour check means this happens once, not on every later frame.
		/// </summary>
		private void _updateCollectionHeader(CollectionHeader header, ViewController vc)
		{
			if (header.gameObject.activeSelf)
			{
				var whiteColor = Color.white;

				if (header.tTitle.color != whiteColor && header.thSprite.isLoaded)
				{
					header.tTitle.color = whiteColor;
					vc.SetBackColor(whiteColor);
				}
			}
		}

		/// <summary>
		/// The array is rebuilt each frame. A list counts as active when its tab button is
		/// disabled, which is how the selected tab shows. My Puzzles lists also need their sub-tab
		/// to be the selected one.
		/// </summary>
		private void LateUpdate()
		{
			var scrollCtrls = new[]
			{
				new ScrollCtrlData
				{
					scrollCtrl = _scrollMainDiscover,
					active = !_tbtnDiscover.button.isEnabled
				},
				new ScrollCtrlData
				{
					scrollCtrl = _scrollDaily,
					active = !_tbtnDaily.button.isEnabled
				},
				new ScrollCtrlData
				{
					scrollCtrl = _scrollDailyContent,
					active = !_tbtnDaily.button.isEnabled
				},
				new ScrollCtrlData
				{
					scrollCtrl = _scrollFilter,
					active = _vcFilter.gameObject.activeSelf
				},
				new ScrollCtrlData
				{
					scrollCtrl = _scrollCollection,
					active = !(_isActiveCollectionCategory ? _vcCollection : _vcCategoryCollection).gameObject.activeSelf
				},
				new ScrollCtrlData
				{
					scrollCtrl = _scrollCategoryCollection,
					active = !(_isActiveCollectionCategory ? _vcCollection : _vcCategoryCollection).gameObject.activeSelf
				},
				new ScrollCtrlData
				{
					scrollCtrl = _scrollCategories,
					active = !_tbtnCategories.button.isEnabled
				},

				new ScrollCtrlData
				{
					scrollCtrl = _scrollCategoryContent,
					active = !_tbtnCategories.button.isEnabled
				},
				new ScrollCtrlData
				{
					scrollCtrl = _scrollMyPuzzles,
					active = !_tbtnMyPuzzles.button.isEnabled && !(_myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_MyPuzzles)
				},
				new ScrollCtrlData
				{
					scrollCtrl = _scrollMyCollections,
					active = !_tbtnMyPuzzles.button.isEnabled && !(_myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_Collections)
				},
				new ScrollCtrlData
				{
					scrollCtrl = _scrollInProgress,
					active =!_tbtnMyPuzzles.button.isEnabled && !(_myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_InProgress)
				},
			};

			// Offsets are saved before reTransform because a re-layout can reset them.
			// ScrollCtrlData must be a class for the assignment inside the foreach to compile.
			foreach (var scrollCtrlData in scrollCtrls)
			{
				if (scrollCtrlData.active)
				{
					scrollCtrlData.offset = scrollCtrlData.scrollCtrl._lastScrolledOffset;
				}
			}

			// Restoring happens only when reTransform reports that an orientation re-layout
			// happened. Inactive lists keep whatever offset the re-layout left them.
			if (_popupManager.reTransform(false, GSPopupManager.ReTransformType.Orientation))
			{
				foreach (var scrollCtrlData in scrollCtrls)
				{
					if (scrollCtrlData.active)
					{
						scrollCtrlData.scrollCtrl._lastScrolledOffset = scrollCtrlData.offset;
						scrollCtrlData.scrollCtrl.scrollToLastOffset();
					}
				}
			}
		}

		/// <summary>
		/// Removes the handlers added elsewhere for subscriptions and store purchases, then tears
		/// down the shared popup manager and drops the reference to it.
		/// </summary>
		private void OnDestroy()
		{
			if (PuzzlesAbSubscriptionManager.IsSubsGroup)
			{
				PuzzlesAbSubscriptionManager.SubsStateChanged -= OnSubsStateChanged;
			}

			if (_store != null)
			{
				_store.PurchaseBegan -= EasyStoreOnPurchaseBegan;
				_store.PurchaseFailed -= EasyStoreOnPurchaseFailed;
				_store.PurchaseComplete -= EasyStoreOnPurchaseComplete;
			}

			GSPopupManager.destroyPopupManager();
			_popupManager = null;
		}

		public GSColorMesh sceneLoaderColorMesh()
		{
			return _colorMeshSceneLoader;
		}

		public GameObject popupGetRoot()
		{
			return this.gameObject;
		}

		/// <summary>
		/// The screen name is reported on the false value of opened, and the status bar is hidden
		/// on that same call. A popup not listed below reports an empty screen name.
		/// </summary>
		public void popupOpening(GSPopupManager.IHandler popup, bool opened)
		{
			if (popup == _popupPreivew && !opened)
			{
				// The status bar stays hidden while the preview shows; it is shown again when the
				// preview closes.
				TALNOZOPlugin.IsStatusBar = false; 
			}

			if (!opened)
			{
				string ebrScreenName = string.Empty;

				if (popup == _popupGameSettings)
				{
					ebrScreenName = "discover-pregamesettings";
				}
				else if (popup == _popupInApp)
				{
					ebrScreenName = "discover-inapp";
				}
				else if (popup == _subPopup)
				{
					ebrScreenName = "discover-innersubscription";
				}
				else if (popup == _popupPopover)
				{
					ebrScreenName = "discover-popover";
				}
				else if (popup == _popupPreivew)
				{
					ebrScreenName = "discover-preview";
				}

				TALNOZOPlugin.talnozoSetActiveScreen(ebrScreenName);
				_screenNameForTimeEvent(popup, null);
			}
		}

		/// <summary>
		/// On the closed call, the screen that is reported comes from the popup manager's current
		/// commonHandler, not from the popup that closed.
		/// </summary>
		public void popupClosing(GSPopupManager.IHandler popup, bool closed)
		{
			if ((popup == _popupPreivew) && closed)
			{
				TALNOZOPlugin.IsStatusBar = true;
			}

			// When the in-app popup closes without a purchase of the settings popup's item and
			// without EBRInApp.wasContinued, a still-visible game-settings popup is closed too.
			if (popup == _popupInApp && closed)
			{
				if (!SingletonMonoBehaviour<PuzzlesStore>.Instance.IsIapPurchased(_popupGameSettings.inapp) && !EBRInApp.wasContinued &&
				    _popupManager.visibilityOf(_popupGameSettings) == GSPopupManager.VisibilityState.Visible)
				{
					_popupManager.popupClose(_popupGameSettings, true);
				}
			}

			if (closed)
			{
				GSPopupManager.IHandler popupHandler = GSPopupManager.shared.commonHandler;
				string screenName = string.Empty;

				if (popupHandler == this)
				{
					screenName = "discover";
				}
				else if (popupHandler == _popupGameSettings)
				{
					screenName = "discover-pregamesettings";
				}
				else if (popupHandler == _popupInApp)
				{
					screenName = "discover-inapp";
				}
				else if (popupHandler == _subPopup)
				{
					screenName = "discover-innersubscription";
				}
				else if (popupHandler == _popupPopover)
				{
					screenName = "discover-popover";
				}
				else if (popupHandler == _popupPreivew)
				{
					screenName = "discover-preview";
				}

				TALNOZOPlugin.talnozoSetActiveScreen(screenName);
				_screenNameForTimeEvent(popupHandler, null);
			}
		}

		/// <summary>
		/// Fixed depth handed to the popup manager for this scene-level handler.
		/// </summary>
		public float popupDepth()
		{
			return 25;
		}

		/// <summary>
		/// Returning false means the escape action is not handled here.
		/// </summary>
		public bool popupPerformEscape()
		{
			return false;
		}

		public bool popupDefaultAnimation()
		{
			return true;
		}

		public void popupAnimationState(float state)
		{
		}

		/// <summary>
		/// Side margins depend on the layout orientation: 26 PT for phone portrait and 16 PT for
		/// both pad layouts. Other orientations keep the previous value. The popover is always
		/// closed before a re-layout.
		/// </summary>
		public void popupBeforeReTransform(GSPopupManager.ReTransformType type)
		{
			switch (GSPopupManager.shared.layoutOrientation)
			{
				case GSPopupManager.Orientation.PhonePortrait:
					_spaceLeftRight = 26 * GameUtils.PT;
					break;
				case GSPopupManager.Orientation.PadPortrait:
					_spaceLeftRight = 16 * GameUtils.PT;
					break;
				case GSPopupManager.Orientation.PadLanscape:
					_spaceLeftRight = 16 * GameUtils.PT;
					break;
			}

			_popupManager.popupClose(_popupPopover, false);
		}

		/// <summary>
		/// Sets the category cell width to 6.4 on phones, 9 on pad portrait and 16 otherwise.
		/// </summary>
		public void PopupAfterReTransform(GSPopupManager.ReTransformType type)
		{
			float width;

			if (_isPhone)
			{
				width = 6.4f;
			}
			else
			{
				if (GSPopupManager.shared.layoutOrientation == GSPopupManager.Orientation.PadPortrait)
				{
					width = 9f;
				}
				else
				{
					width = 16f;
				}
			}

			foreach (var cbWidth in _layoutCategoriesWidth)
			{
				if (cbWidth != null)
				{
					cbWidth.dWidth.defaultValue = width;
				}
			}

			// On phones the banner's visibility is updated, and the banner object is destroyed
			// once ads are removed.
			if (_isPhone)
			{
				AdsManagerOld.updateBannerVisible(shouldShow: true, fromIphone: false, force: false);

				if (AdsManagerOld.adsRemoved && _adBanner != null)
				{
					Destroy(_adBanner);
				}
			}

			// Phone portrait splits the screen width between the four tab buttons. For example, a
			// span of 6.4 gives each button a width of 1.6. Other layouts size the footer spaces
			// instead, at 0.078125 of the span, so a span of 16 gives 1.25.
			if (_popupManager.layoutOrientation == GSPopupManager.Orientation.PhonePortrait)
			{
				foreach (var button in new[] {  _tbtnDiscover, _tbtnDaily, _tbtnCategories, _tbtnMyPuzzles })
				{
					var layout = button.GetComponent<GSLayoutV2>();
					layout.dWidth.defaultValue = 0.25f*(_trBottomRight.localPosition.x - _trTopLeft.localPosition.x);
				}
			}
			else
			{
				foreach (var fs in _layoutFooterSpaces)
				{
					fs.dWidth.defaultValue = 0.078125f*(_trBottomRight.localPosition.x - _trTopLeft.localPosition.x);
				}
			}

			var layouts = new [] { _layoutRoot, 
				_layoutRootInApp, 
				_layoutRootGameSettings, 
				_layoutRootPopover, 
				_layoutRootPreview,
				_layoutGameSettingsIPhone,
				_layoutRootSubsctiption,
				_layoutRootSubsctiptionIphone };

			// Each root layout fills the rectangle between the two corner transforms. It is moved
			// back to the origin but keeps its z, then lays out its children.
			foreach (var layout in layouts)
			{
				layout.dWidth.defaultValue = (_trBottomRight.localPosition.x - _trTopLeft.localPosition.x);
				layout.dHeight.defaultValue = (_trTopLeft.localPosition.y - _trBottomRight.localPosition.y);
				layout.transform.localPosition = new Vector3(0, 0,  layout.transform.localPosition.z);
				layout.layoutChilds();
			}

			// Manual re-layouts stop after resizing. Any other type rebuilds all the content.
			if (type != GSPopupManager.ReTransformType.Manual)
			{
				// The current edit selection is copied to _previousEditSelected before it is
				// cleared, so _updateEditSelectors can work from the earlier selection after the
				// rebuild.
				_previousEditSelected.Clear();
				_previousEditSelected.AddRange(_editSelected);

				_editSelected.Clear();

				_reloadData();

				// Each build call gets true when its list is not the one in view. For the daily
				// and category content, true also applies when their view controller is neither
				// presented nor presenting.
				_buildMainDiscover(_tbtnDiscover.button.isEnabled);
				_buildDailyList(_tbtnDaily.button.isEnabled);
				_buildDailyContent(_tbtnDaily.button.isEnabled || !(_vcDailyContent.isPresented || _vcDailyContent.isPresenting));
				BuildCategories(_tbtnCategories.button.isEnabled);
				BuildCategoryContent(_tbtnCategories.button.isEnabled || !(_vcCategoryContent.isPresented || _vcCategoryContent.isPresenting));
				_buildFilter(!_vcFilter.gameObject.activeSelf);
				_buildMyPuzzles(_tbtnMyPuzzles.button.isEnabled || _myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_MyPuzzles);
				_buildMyCollections(_tbtnMyPuzzles.button.isEnabled || _myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_Collections);
				_buildInProgress(_tbtnMyPuzzles.button.isEnabled || _myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_InProgress);
				_buildCollection((_isActiveCollectionCategory ? _vcCollection : _vcCategoryCollection).gameObject.activeSelf, _isActiveCollectionCategory);

				_updateEditSelectors();
			}
		}

		/// <summary>
		/// Pictures are loaded before saves are joined to them, so the join uses the fresh picture
		/// list.
		/// </summary>
		private void _reloadData()
		{
			_pictures.load();
			_collections.load();
			_saves.load();
			_saves.joinPictures(_pictures);
		}

		public virtual void buttonBegan(GSTouchPerformer.IHandler button)
		{
		}

		public virtual void buttonUpdateState(GSTouchPerformer.IHandler button)
		{
		}

		/// <summary>
		/// Returns true at the first non-null button whose handler matches, and sets event_from
		/// from that button's "event_from" value. A null array or no match returns false and leaves
		/// event_from unchanged.
		/// </summary>
		private bool _isButton(GSTouchPerformer.IHandler button, ref GSButton[] btns, ref string event_from)
		{
			if (btns == null)
			{
				return false;
			}

			foreach (var btn in btns)
			{
				if (btn != null && btn.asHandler == button)
				{
					event_from = btn.valueof<string>("event_from");
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only checked on non-tablet devices when _isAnimDeletePuzzleNotNull is set. A UI popup
		/// counts as shown when the first child of the daily list, delete, start or preview
		/// animation object is active.
		/// </summary>
		public bool IsUguiPopupShowed()
		{
			if (_isAnimDeletePuzzleNotNull && ScreenUtils.DeviceType != ScreenUtils.TypeOfMobileDevice.Tablet)
			{
				if (_dailyList != null || _animDeletePuzzle != null || _animStart != null || _animPreview != null)
				{
					if (_dailyList.transform.GetChild(0).gameObject.activeSelf
					    || _animDeletePuzzle.transform.GetChild(0).gameObject.activeSelf
					    || _animStart.transform.GetChild(0).gameObject.activeSelf
					    || _animPreview.transform.GetChild(0).gameObject.activeSelf)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Reports the settings popup as shown only on phones, and only while it is active in the
		/// hierarchy.
		/// </summary>
		public bool IsGameSettingsShowed()
		{
			if (_popupGameSettings != null && _popupGameSettings.gameObject.activeInHierarchy && _isPhone)
			{
				return true;
			}
			return false;
		}

		public bool IsInnerSubscribtionShowed()
		{
			if (_subPopup != null && _subPopup.gameObject.activeInHierarchy && _isPhone)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Resumes the paused objects under the daily content view's transform.
		/// </summary>
		public void ResumeDaily()
		{
			GSPauseObject.resume(_vcDailyContent.transform);
		}
	}
}
