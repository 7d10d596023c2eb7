/*
 * Runs the main menu's popovers, tab switching and scroll reactions for the puzzle browser. A
 * tapped picture button carries its data in a values dictionary. `_savePopover` and
 * `_mysteryPopover` either play an animated sheet or build a popover whose buttons carry new
 * values dictionaries. They also store `_lastButton`, `_save` and the mystery fields, which
 * `StartNewStuff` and `SaveStuff` read later. Scroll callbacks scale or dock section titles,
 * stretch collection headers, fill category rows lazily from their JSON and snap paged scrolls.
 * Tab clicks cancel pending loaders, toggle roots and rebuild each section, clearing only those
 * that are hidden.
 */
using TALNOZOCore;
using GameSize;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using GSEC;

namespace MainScene
{
	public partial class Processor : MonoBehaviour, GSSceneLoader.IHandler, GSButton.IHandler, GSScrollCtrl.IHandler, ViewController.IHandler, AdsManagerOld.IHandler, GSPopupManager.IHandler
	{
		/// <summary>
		/// Dispatches on the "ltype" value. "spicture" starts a download and waits for it, except
		/// in edit mode. "ipicture" loads an already known picture. "inapp" goes to OnNotSafe. Any
		/// other value, or none, does nothing. The btn argument is replaced by `_lastButton`, so
		/// `_lastButton` must be set before this is called.
		/// </summary>
		public void StartNewStuff(GSButton btn)
		{
			btn = _lastButton;
			string ltype = btn.valueof<string>("ltype", null);
			if (ltype != null)
			{
				if (!(ltype == "spicture"))
				{
					if (!(ltype == "ipicture"))
					{
						if (ltype == "inapp")
						{
							OnNotSafe(btn, true);
						}
					}
					else
					{
						// Read before the edit-mode check because the default tap event below
						// needs its id and mystery flag.
						EBRIPictures.Picture picture = btn.valueof<EBRIPictures.Picture>("ipicture", null);
						TALNOZOEvent.talnozoEventSet_store_puzzle_purchase_from(btn.valueof<string>("event_from", null), btn.valueof<string>("event_category", null));
						if (_editMode)
						{
							_clickEditItem(btn.values, btn.GetComponent<IconPicture>());
						}
						else
						{
							// Set only on buttons built by `_savePopover`'s start-new option. When
							// present it takes precedence over "event_name", which takes
							// precedence over the default preview-tap event.
							TALNOZOInProgress.Item saveFrom = btn.valueof<TALNOZOInProgress.Item>("event_from_save", null);
							if (saveFrom != null)
							{
								// The percent is rounded down to a multiple of 5 by integer
								// division: completed 0.437 gives 43, then 8, then 40.
								TALNOZOEvent.create("popup_inprogress_startNew").param("percent", (int)(saveFrom.completed * 100f) / 5 * 5).log();
							}
							else
							{
								string eventName = btn.valueof<string>("event_name", null);
								if (eventName != null)
								{
									TALNOZOEvent.create(eventName).log();
								}
								else
								{
									TALNOZOEvent.create("store_puzzlePreview_tap").param("id", picture.spicture_id).param("from", btn.valueof<string>("event_from", null))
										.param("category", btn.valueof<string>("event_category", null))
										.param("paid", "false")
										.param("type", picture.isMystery ? "mystery" : "normal")
										.log();
								}
							}
							// Both the settings popup and the subscription popup get the same
							// picture and next-pictures, so whichever one OpenSettingsPopup shows
							// is ready.
							_popupGameSettings.setTempTexture(_tempSpriteOf(btn));
							_popupGameSettings.loadIPicture(picture);
							_popupGameSettings.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
							_popupGameSettings.inapp = null;
							_subPopup.setTempTexture(_tempSpriteOf(btn));
							_subPopup.loadIPicture(picture);
							_subPopup.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
							_subPopup.inapp = null;
							// inapp was just set to null, so this takes OpenSettingsPopup's branch
							// that opens the settings popup.
							OpenSettingsPopup(_popupGameSettings.inapp);
						}
					}
				}
				else if (!_editMode)
				{
					TALNOZOEvent.talnozoEventSet_store_puzzle_purchase_from(btn.valueof<string>("event_from", null), btn.valueof<string>("event_category", null));
					int spictureId = btn.valueofs("spicture_id", 0);
					// Reloads data before the save lookup and download below.
					_reloadData();
					TALNOZOInProgress.Item saveFrom = btn.valueof<TALNOZOInProgress.Item>("event_from_save", null);
					if (saveFrom != null)
					{
						TALNOZOEvent.create("popup_inprogress_startNew").param("percent", (int)(saveFrom.completed * 100f) / 5 * 5).log();
					}
					else
					{
						string eventName = btn.valueof<string>("event_name", null);
						if (eventName != null)
						{
							TALNOZOEvent.create(eventName).log();
						}
						else
						{
							TALNOZOEvent.create("store_puzzlePreview_tap").param("id", btn.valueofs("spicture_id", 0)).param("from", btn.valueof<string>("event_from", null))
								.param("category", btn.valueof<string>("event_category", null))
								.param("type", btn.valueof<string>("event_picture_type", null))
								.param("paid", "false")
								.log();
						}
					}
					// Starts the download. The two popups then wait on the same id; a nonzero
					// "dday" value is passed as the third flag.
					TALNOZOPlugin.talnozoSPictureDownload(spictureId, btn.valueof<string>("jContent", null));
					_popupGameSettings.setTempTexture(_tempSpriteOf(btn));
					_popupGameSettings.waitSPicture(spictureId, handle_time: true, btn.valueofs("dday", 0) != 0);
					_popupGameSettings.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
					_popupGameSettings.inapp = null;
					_subPopup.setTempTexture(_tempSpriteOf(btn));
					_subPopup.waitSPicture(spictureId, handle_time: true, btn.valueofs("dday", 0) != 0);
					_subPopup.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
					_subPopup.inapp = null;
					OpenSettingsPopup(_popupGameSettings.inapp);
				}
			}
		}

		/// <summary>
		/// Continues the in-progress save stored by `_savePopover`. It copies the save's rotation,
		/// size, ids, type and textures into GameUtils statics, then loads the game scene, which
		/// reads them. The icon texture is passed only for mystery pictures.
		/// </summary>
		public void SaveStuff()
		{
			TALNOZOInProgress.Item save = _save;
			TALNOZOEvent.create("popup_inprogress_continue").param("percent", (int)(save.completed * 100f) / 5 * 5).log();
			GameUtils.activeRotation = save.rotation;
			GameUtils.activeGameSize = save.size;
			GameUtils.activeSaveId = save.save_id;
			GameUtils.activePictureId = save.picture_id;
			GameUtils.activePictureType = save.picture_type;
			GameUtils.gameSelfLoadTexture = save.game;
			// nextPictures comes from `_lastButton`, not from the save, so it depends on
			// `_savePopover` having stored both together.
			GameUtils.activeNextPictures = _lastButton.valueof<NextPictures>("nextPictures", null);
			GameUtils.iconSelfLoadTexture = (save.isMystery ? save.icon : null);
			GSSceneLoader.sceneLoad(GameUtils.sceneGame, "1_Load");
		}

		/// <summary>
		/// Returns true when the button carries an in-progress "save", after showing a choice
		/// between continuing it and starting over. Returns false so the caller can handle a button
		/// without a save in another way.
		/// </summary>
		private bool _savePopover(GSButton btn)
		{
			TALNOZOInProgress.Item save = btn.valueof<TALNOZOInProgress.Item>("save", null);
			if (save != null)
			{
				TALNOZOEvent.create("popup_inprogress_shown").param("percent", (int)(save.completed * 100f) / 5 * 5).param("from", btn.valueof<string>("event_from", null))
					.log();
				bool notIphone = false;
				if (!GameUtils.isIphone)
				{
					notIphone = true;
				}
				// On a phone or on any non-iPhone device, state is stored for
				// `SaveStuff`/`StartNewStuff` and an animated sheet is played. Otherwise a popover
				// is anchored to the tapped button.
				if (_isPhone || notIphone)
				{
					saveProgress = save.completed;
					_lastButton = btn;
					_save = save;
					// The sheet is skipped while another UGUI popup is showing, though the state
					// above is still replaced.
					if (!IsUguiPopupShowed())
					{
						AdsManagerOld.updateBannerVisible(false, true, false);
						GSPauseObject.pause(_vcMyPuzzles.transform);
						_animStart.Play("show_popup");
					}
				}
				else
				{
					Color startNewColor = new Color(1f, 0.23137256f, 0.1882353f, 1f);
					Color continueColor = new Color(0.17254902f, 0.78039217f, 0.44313726f, 1f);
					_popupPopover.tTitle.text = L.text("popover_solved_text");
					_popupPopover.clearButtons();
					TextButton continueButton = _popupPopover.addButton(continueColor);
					continueButton.text = L.text("popover_solved_continue");
					// The "save" ltype and the "save" entry are what the continue button is later
					// dispatched on; "event_is_popover" marks it as coming from this popover.
					continueButton.button.values = new Dictionary<string, object>
					{
						{
							"ltype",
							"save"
						},
						{
							"event_is_popover",
							true
						},
						{
							"save",
							save
						},
						{
							"event_from",
							btn.valueof<string>("event_from", null)
						},
						{
							"nextPictures",
							btn.valueof<NextPictures>("nextPictures", null)
						}
					};
					TextButton startNewButton = _popupPopover.addButton(startNewColor);
					startNewButton.text = L.text("popover_solved_startNew");
					// The start-new button copies the tapped button's values and overrides them.
					// It clears "save" so this popover does not reopen, unlocks the picture, skips
					// the mystery popover, links the sprite, and sets "event_from_save" so
					// `StartNewStuff` logs the start-new event with the percent.
					startNewButton.button.values = new Dictionary<string, object>(btn.values);
					if (startNewButton.button.values != null)
					{
						startNewButton.button.values["save"] = null;
						startNewButton.button.values["is_locked"] = false;
						startNewButton.button.values["skip_mystery"] = true;
						startNewButton.button.values["link_sprite"] = btn.GetComponent<UPJThreadedSprite>();
						startNewButton.button.values["event_from_save"] = save;
					}
					_popupPopover.layoutContent.layoutChilds();
					_popupPopover.popoverLayout(btn.GetComponent<GSTouchPerformer>());
					// Runs only when the popover is dismissed by tapping its background, so the
					// close event is not logged when one of its buttons is chosen.
					_popupPopover.delegateCloseBackground = delegate
					{
						TALNOZOEvent.create("popup_inprogress_close").param("percent", (int)(save.completed * 100f) / 5 * 5).log();
					};
					_popupManager.popupOpen(_popupPopover);
				}
				return true;
			}
			return false;
		}

		public void CloseSubPopup(bool animated = true)
		{
			_popupManager.popupClose(_subPopup, animated);
		}

		/// <summary>
		/// Uses the store's price for the item's "inapp" id when a store exists and returns a
		/// non-empty price. Otherwise it falls back to the localized buy label in upper case.
		/// </summary>
		private string GetPrice(EBRJson jItem, bool shouldDownload = true)
		{
			string s = string.Empty;
			if (_store != null)
			{
				s = _store.GetPrice(jItem["inapp"].asString, shouldDownload);
			}
			if (string.IsNullOrEmpty(s))
			{
				s = L.text("subs_btn_buy").ToUpper();
			}
			return s;
		}

		/// <summary>
		/// Opens the game settings popup when there is no inapp id, the user is outside the
		/// subscription group, the id's PlayerPrefs flag equals 1, or a subscription was bought.
		/// Otherwise it opens the subscription popup.
		/// </summary>
		public void OpenSettingsPopup(string inapp, bool animated = true)
		{
			bool flag = PlayerPrefs.GetInt(inapp, 0) == 1;
			bool isSubsGroup = PuzzlesAbSubscriptionManager.IsSubsGroup;
			if (inapp == null || !isSubsGroup || flag || PuzzlesAbSubscriptionManager.IsSubsBought)
			{
				if (_isPhone)
				{
					_popupManager.popupOpenTransformAnimation(_popupGameSettings, GameUtils.isIphoneX ? (-23f) : (-19.5f));
				}
				else
				{
					_popupManager.popupOpen(_popupGameSettings, animated);
				}
			}
			else if (isSubsGroup)
			{
				// ShowCount is incremented and saved before logging, so the first show logs cnt 1.
				int num = GameSubscriptionPopup.ShowCount;
				num++;
				GameSubscriptionPopup.ShowCount = num;
				// The subscription popup's transform is resumed before opening so it reacts to
				// input while shown.
				GSPauseObject.resume(_subPopup.transform);
				_popupManager.popupOpen(_subPopup, animated);
				TALNOZOEvent.create("sub_unlockscreen").param("cnt", num).param("from", GetScreenNameForTimeEvent())
					.log();
			}
		}

		/// <summary>
		/// Offers a preview or a start-new for a mystery picture, using either an animated sheet or
		/// a popover anchored to the button, chosen as in `_savePopover`.
		/// </summary>
		private void _mysteryPopover(EBRIPictures.Picture ipicture, GSButton btn)
		{
			TALNOZOEvent.create("popup_mystery_shown").param("from", btn.valueof<string>("event_from", null)).log();
			bool notIphone = false;
			if (!GameUtils.isIphone)
			{
				notIphone = true;
			}
			if (_isPhone || notIphone)
			{
				mysteryipicture = ipicture;
				mysteryBtn = btn;
				_lastButton = btn;
				// The banner is hidden only on an iPhone that counts as a phone, the only case
				// that reaches this line with notIphone false.
				if (!notIphone)
				{
					AdsManagerOld.updateBannerVisible(false, true, false);
				}
				GSPauseObject.pause(_vcMyPuzzles.transform);
				_animPreview.Play("show_popup");
			}
			else
			{
				GSTouchPerformer touchPerformer = btn.GetComponent<GSTouchPerformer>();
				Color startNewColor = new Color(1f, 0.23137256f, 0.1882353f, 1f);
				Color previewColor = new Color(0.17254902f, 0.78039217f, 0.44313726f, 1f);
				_popupPopover.tTitle.text = L.text("popover_mystery_text");
				_popupPopover.clearButtons();
				TextButton previewButton = _popupPopover.addButton(previewColor);
				previewButton.text = L.text("popover_mystery_preview");
				// "mystery_preview" is the ltype this popover's preview button is dispatched on.
				previewButton.button.values = new Dictionary<string, object>
				{
					{
						"ltype",
						"mystery_preview"
					},
					{
						"ipicture",
						ipicture
					}
				};
				TextButton startNewButton = _popupPopover.addButton(startNewColor);
				startNewButton.text = L.text("popover_mystery_startNew");
				// The start-new button gets ltype "ipicture" so it goes through `StartNewStuff`'s
				// picture path. "skip_mystery" keeps the mystery popover from reopening, and
				// "event_name" replaces the default tap event.
				startNewButton.button.values = new Dictionary<string, object>
				{
					{
						"ltype",
						"ipicture"
					},
					{
						"ipicture",
						ipicture
					},
					{
						"skip_mystery",
						true
					},
					{
						"nextPictures",
						btn.valueof<NextPictures>("nextPictures", null)
					},
					{
						"event_name",
						"popup_mystery_startNew"
					}
				};
				_popupPopover.layoutContent.layoutChilds();
				_popupPopover.popoverLayout(touchPerformer);
				_popupPopover.delegateCloseBackground = delegate
				{
					TALNOZOEvent.create("popup_mystery_close").log();
				};
				_popupManager.popupOpen(_popupPopover);
			}
		}

		public void ResumeMyPuzzles()
		{
			GSPauseObject.resume(_vcMyPuzzles.transform);
		}

		/// <summary>
		/// Shows the delete-confirmation sheet only when no UGUI popup is already showing. It hides
		/// the banner and pauses My Puzzles input; `ResumeMyPuzzles` undoes the pause.
		/// </summary>
		private void _confirmDeletePopover()
		{
			if (!IsUguiPopupShowed())
			{
				AdsManagerOld.updateBannerVisible(false, true, false);
				GSPauseObject.pause(_vcMyPuzzles.transform);
				_animDeletePuzzle.Play("show_popup");
			}
		}

		/// <summary>
		/// Called while a scroll moves; item is null for whole-content movement. Section title
		/// effects run only for whole-content movement, and category rows are then filled for
		/// `_scrollCategoryContent`.
		/// </summary>
		public virtual void scrollCtrlScrolling(GSScrollCtrl ctrl, GSScrollCtrl.Item item, bool user, bool ended)
		{
			if (ctrl == _scrollMainDiscover)
			{
				if (item == null)
				{
					// Offset of the content top from the view centre; the title docks once it
					// passes 0.770 and grows while pulled down.
					float topOffset = ctrl.mover.localPosition.y - ctrl.size.y * 0.5f;
					_vcDiscover.SetTitleInTop(topOffset >= 0.770f);
					// The offset is clamped to -2.5..0 and mapped to a scale of 1..1.1: an offset
					// of -1.25 gives 0.5 × 0.1 + 1 = 1.05. Positive offsets keep the scale at 1.
					float titleScale = Mathf.Clamp(topOffset, -2.5f, 0f) / -2.5f * 0.1f + 1f;
					_vcTitleMainDiscover.title.transform.localScale = new Vector3(titleScale, titleScale, 1f);
				}
			}
			else if (ctrl == _scrollCategories)
			{
				if (item == null)
				{
					float topOffset = ctrl.mover.localPosition.y - ctrl.size.y * 0.5f;
					_vcCategories.SetTitleInTop(topOffset >= 0.770f);
					float titleScale = Mathf.Clamp(topOffset, -2.5f, 0f) / -2.5f * 0.1f + 1f;
					if (_vcTitleCategories != null)
					{
						_vcTitleCategories.title.transform.localScale = new Vector3(titleScale, titleScale, 1f);
					}
				}
			}
			else if (ctrl == _scrollCollection || ctrl == _scrollCategoryCollection)
			{
				if (item == null)
				{
					// The main and category collection scrolls share this logic and differ only in
					// the controller and header used.
					ViewController vc = ((ctrl == _scrollCollection) ? _vcCollection : _vcCategoryCollection);
					CollectionHeader header = ((ctrl == _scrollCollection) ? _collectionHeader : _collectionCategoryHeader);
					float topOffset = ctrl.mover.localPosition.y - ctrl.size.y * 0.5f;
					// Fading runs over the header height minus 64 points. fade goes from 0 at the
					// top to 1 once the offset reaches that distance, which also docks the title.
					float fadeDistance = header.layout.dHeight.getActual() - 64f * GameUtils.PT;
					float fade = Mathf.Clamp(topOffset, 0f, fadeDistance) / fadeDistance;
					vc.SetHeaderFade(fade);
					float headerHeight = 5.5f;
					if (!_isPhone)
					{
						headerHeight = 4.2f + _statusBarHeight;
					}
					// When pulled down (negative offset) the header grows by the pull and its
					// centre moves with it. On a phone, an offset of -1 gives height 6.5 and y =
					// -3.25 + 1 = -2.25.
					header.layout.dHeight.defaultValue = headerHeight + ((topOffset < 0f) ? (0f - topOffset) : 0f);
					header.transform.localPosition = GSUtils.vec3y(header.transform.localPosition, (0f - header.layout.dHeight.defaultValue) * 0.5f + ((topOffset < 0f) ? (0f - topOffset) : 0f));
					header.layout.layoutChilds();
					vc.SetTitleInTop(topOffset >= fadeDistance);
				}
			}
			else if (ctrl == _scrollDaily && item == null)
			{
				float topOffset = ctrl.mover.localPosition.y - ctrl.size.y * 0.5f;
				_vcDailyList.SetTitleInTop(topOffset >= 0.770f);
				float titleScale = Mathf.Clamp(topOffset, -2.5f, 0f) / -2.5f * 0.1f + 1f;
				if (_vcTitleDaily != null)
				{
					_vcTitleDaily.title.transform.localScale = new Vector3(titleScale, titleScale, 1f);
				}
			}
			// Everything below fills the category content rows and applies only to
			// `_scrollCategoryContent` with no item.
			if (!(ctrl == _scrollCategoryContent) || item != null)
			{
				return;
			}
			foreach (GSScrollCtrl.Item row in ctrl.items)
			{
				// A row is filled once, when it becomes auto-active while it still holds its JSON.
				// Setting jContent to null at the end prevents a second fill.
				if (row.isAutoActive && row.jContent != null)
				{
					NextPictures nextPictures = row.values.getat<NextPictures>("nextPictures", null);
					for (int i = 0; i < row.jContent.count; i++)
					{
						EBRJson jItem = row.jContent[i];
						// The "__"-prefixed fields are layout values stored in each item's JSON
						// beforehand: item size, gap and x position within the row.
						float itemSize = jItem["__itemSize1"].asFloat;
						float spaceSize = jItem["__spaceSize"].asFloat;
						float itemX = jItem["__x"].asFloat;
						string category = jItem["__event_name"].asString;
						IconPicture iconPicture = null;
						CollectionItem collectionItem = null;
						if (jItem["ltype"].asString == "collection")
						{
							collectionItem = _poolCollectionsItems.instantiatePool(row.gobj.transform, new Vector3(itemX, 0f, 0f)).GetComponent<CollectionItem>();
							iconPicture = collectionItem.iconPicture;
							collectionItem.tText.text = localizedField(jItem["messages"]);
							// A collection tile spans two item widths plus one gap: itemSize 2 and
							// gap 0.5 give a width of 4.5.
							iconPicture.layout.layoutChilds(itemSize * 2f + spaceSize, itemSize);
							iconPicture.layout.layoutChilds(itemSize * 2f + spaceSize, itemSize);
							iconPicture.button.values = new Dictionary<string, object>
							{
								{
									"ltype",
									"collection-category"
								},
								{
									"collection_id",
									jItem["collection_id"].asInt
								},
								{
									"event_from",
									$"category_{category}"
								},
								{
									"event_category",
									jItem["event_category"].asString
								}
							};
						}
						else
						{
							iconPicture = _poolPictures.instantiatePool(row.gobj.transform, new Vector3(itemX, 0f, 0f)).GetComponent<IconPicture>();
							iconPicture.layout.layoutChilds(itemSize, itemSize);
							// `_buildLabel` returns the picture's in-progress save, if any, and
							// `_parseLink` puts it into the button values that `_savePopover`
							// checks on tap.
							TALNOZOInProgress.Item save = _buildLabel(iconPicture, jItem);
							iconPicture.updateLabel();
							iconPicture.button.values = _parseLink(jItem, null, save, nextPictures);
						}
						// A prepared tap event is stored in the button values with a 1-based
						// position in the row. Its orientation is "landscape" only for the pad
						// landscape layout.
						iconPicture.button.values["event1"] = TALNOZOEvent.create("categories_itemTap").param("orientation", (GSPopupManager.shared.layoutOrientation != GSPopupManager.Orientation.PadLanscape) ? "portrait" : "landscape")
							.param("number", i + 1)
							.param("name", category)
							.param("type", _event_content_type(jItem))
							.param("id", _event_content_id(jItem));
						row.addPooledItem(iconPicture.GetComponent<GSInstantiatePoolItem>());
						// Pooled items are registered with the row before their icon is requested
						// at a raised loading priority.
						iconPicture.thSprite.priority = 100f;
						TALNOZOCore.Processor.shared.loadSpriteUrl(iconPicture.thSprite, jItem["icon"].asString);
						if (collectionItem != null)
						{
							collectionItem.updateLabel();
							// A price and store link are shown on collection tiles only in the
							// subscription-off and subscription-out groups. The price is read
							// without starting a download.
							if (PuzzlesAbSubscriptionManager.SubsGroup == AbSubscribtionKey.ab_subs_off || PuzzlesAbSubscriptionManager.SubsGroup == AbSubscribtionKey.ab_subs_out)
							{
								collectionItem.iconPicture.storeId = jItem["inapp"].asString;
								collectionItem.iconPicture.StoreProperty = _store;
								collectionItem.price = GetPrice(jItem, shouldDownload: false);
							}
						}
					}
					row.jContent = null;
				}
			}
		}

		/// <summary>
		/// Accepts every touch on every scroll.
		/// </summary>
		public virtual bool scrollCtrlTouchBegan(GSScrollCtrl ctrl, GSTouch touch, System.Collections.ObjectModel.ReadOnlyCollection<GSTouchPerformer> casted)
		{
			return true;
		}

		/// <summary>
		/// Snaps a scroll with the SNAP flag to the nearest non-space item when the scroll ends;
		/// returns false to leave the position unchanged.
		/// </summary>
		public virtual bool scrollCtrlLimitPosition(GSScrollCtrl ctrl, ref float position, bool isend, GSScrollCtrl.enLimitFlags lflags)
		{
			if (isend && (ctrl.flags & (int)GSScrollCtrl.FLAGS.SNAP) == (int)GSScrollCtrl.FLAGS.SNAP)
			{
				float x = ctrl.size.x;
				// Item edges are measured from the leading side of the view: the left edge plus
				// `_spaceLeftRight`, or the mirrored right edge in right-to-left layouts.
				float itemOffset = (GSUtils.rightToLeft ? (x * 0.5f - _spaceLeftRight) : ((0f - x) * 0.5f + _spaceLeftRight));
				float nearestDistance = 0f;
				GSScrollCtrl.Item nearest = null;
				float result = position;
				foreach (GSScrollCtrl.Item scrollItem in ctrl.items)
				{
					if (!scrollItem.isSpace)
					{
						// With a view width of 10 and a side space of 1, the first item sits at
						// -4. A second item after a 3-wide one sits at -7. A position of -6 is 2
						// from the first and 1 from the second, so it snaps to -7.
						float distance = Mathf.Abs(position - itemOffset);
						if (nearest == null || distance < nearestDistance)
						{
							nearest = scrollItem;
							nearestDistance = distance;
							result = itemOffset;
						}
						// The offset advances past space items too, so gaps shift later items but
						// are never snapped to.
						itemOffset = (GSUtils.rightToLeft ? (itemOffset + scrollItem.size) : (itemOffset - scrollItem.size));
						continue;
					}
					itemOffset = (GSUtils.rightToLeft ? (itemOffset + scrollItem.size) : (itemOffset - scrollItem.size));
				}
				if (nearest != null)
				{
					// A position still inside the leading edge snaps straight to the nearest item.
					if ((position >= (0f - x) * 0.5f && !GSUtils.rightToLeft) || (position <= x * 0.5f && GSUtils.rightToLeft))
					{
						position = result;
						return true;
					}
					// Past the leading edge, if the scroll reports hitting its min limit (max in
					// right-to-left), the position is left as it is.
					if (((lflags & GSScrollCtrl.enLimitFlags.min) == GSScrollCtrl.enLimitFlags.min && !GSUtils.rightToLeft) || ((lflags & GSScrollCtrl.enLimitFlags.max) == GSScrollCtrl.enLimitFlags.max && GSUtils.rightToLeft))
					{
						return true;
					}
					// Otherwise the snap target is used if the content still covers the trailing
					// edge from there. If not, the position is clamped so the end of the content
					// lines up with the trailing edge.
					if ((result + ctrl.activeSize >= x * 0.5f && !GSUtils.rightToLeft) || (result - ctrl.activeSize <= (0f - x) * 0.5f && GSUtils.rightToLeft))
					{
						position = result;
						return true;
					}
					position = (GSUtils.rightToLeft ? ((0f - x) * 0.5f + ctrl.activeSize) : (x * 0.5f - ctrl.activeSize));
					return true;
				}
			}
			return false;
		}

		public virtual void scrollCtrlOnReordered(GSScrollCtrl ctrl)
		{
		}

		/// <summary>
		/// The tapped tab's button is disabled and every other tab's button is enabled, so the
		/// current tab can't be tapped again. Only the tapped tab's roots stay active.
		/// </summary>
		private void _onClickTabButton(GSTouchPerformer.IHandler button)
		{
			if (_store != null)
			{
				_store.LoadProducts();
			}
			_tbtnDiscover.button.isEnabled = button != _tbtnDiscover.button.asHandler;
			_tbtnDaily.button.isEnabled = button != _tbtnDaily.button.asHandler;
			_tbtnCategories.button.isEnabled = button != _tbtnCategories.button.asHandler;
			_tbtnMyPuzzles.button.isEnabled = button != _tbtnMyPuzzles.button.asHandler;
			_rootDiscover.SetActive(button == _tbtnDiscover.button.asHandler);
			_rootDailyEmpty.SetActive(button == _tbtnDaily.button.asHandler);
			_rootDaily.SetActive(button == _tbtnDaily.button.asHandler);
			_rootCategoriesEmpty.SetActive(button == _tbtnCategories.button.asHandler);
			_rootCategories.SetActive(button == _tbtnCategories.button.asHandler);
			_rootMyPuzzles.SetActive(button == _tbtnMyPuzzles.button.asHandler);
			// View controllers pushed inside tabs that are now hidden are dismissed, so returning
			// to a tab starts at its root.
			if (button != _tbtnDiscover.button.asHandler)
			{
				_vcDiscover.DismissAll();
			}
			if (button != _tbtnDaily.button.asHandler)
			{
				_vcDailyContent.DismissAll();
			}
			if (button != _tbtnCategories.button.asHandler)
			{
				_vcCategoryContent.DismissAll();
			}
			if (button != _tbtnMyPuzzles.button.asHandler)
			{
				_vcMyPuzzles.DismissAll();
			}
			// All three content loaders are cancelled first. The category loader is restarted only
			// on a non-phone, and the daily loader only for its tab or while daily content is
			// awaited.
			_loCategory.cancel();
			_loCollection.cancel();
			_loDaily.cancel();
			if (button == _tbtnCategories.button.asHandler && _activeCategory != 0 && !_isPhone)
			{
				_loCategory.load(TALNOZOPlugin.talnozoContentLoadCategory(_activeCategory));
				_processLoadings();
			}
			if ((button == _tbtnDaily.button.asHandler && _activeDailyMonth != 0) || shouldWaitForDaily)
			{
				_loDaily.load(TALNOZOPlugin.talnozoContentLoadDaily(_activeDailyMonth));
				_processLoadings();
			}
			// A true argument only clears a section, so hidden tabs are emptied. The daily and
			// category content are also only cleared unless their controller is presented or
			// presenting.
			_buildMainDiscover(button != _tbtnDiscover.button.asHandler);
			_buildDailyList(button != _tbtnDaily.button.asHandler);
			_buildDailyContent(button != _tbtnDaily.button.asHandler || !(_vcDailyContent.isPresented || _vcDailyContent.isPresenting));
			if (!_isPhone)
			{
				BuildCategories(button != _tbtnCategories.button.asHandler);
				BuildCategoryContent(button != _tbtnCategories.button.asHandler || !(_vcCategoryContent.isPresented || _vcCategoryContent.isPresenting));
			}
			else
			{
				// Phones have no category builds here; the daily tab is reset by simulating a tap
				// on its today button.
				buttonClick(_tbtnDailyToday.button);
			}
			if (button == _tbtnMyPuzzles.button.asHandler)
			{
				_onClickTabMyPuzzlesButton(_tbtnMyPuzzles_MyPuzzles);
			}
			_turnEditMode(edit: false);
			_screenNameForTimeEvent(_popupManager.commonHandler);
		}

		/// <summary>
		/// Switches the My Puzzles sub-tab: it shows the matching scroll, maps it to a delete type
		/// (none if the button matches no sub-tab), drops any edit selection, and rebuilds the
		/// shown list while clearing the other two.
		/// </summary>
		private void _onClickTabMyPuzzlesButton(TextButton button)
		{
			_myPuzzles_tabsCtrl.setSelected(button);
			_scrollMyPuzzles.gameObject.SetActive(button == _tbtnMyPuzzles_MyPuzzles);
			_scrollMyCollections.gameObject.SetActive(button == _tbtnMyPuzzles_Collections);
			_scrollInProgress.gameObject.SetActive(button == _tbtnMyPuzzles_InProgress);
			_editSelected.Clear();
			_previousEditSelected.Clear();
			_selectedDeleteType = enDeleteType.none;
			if (button == _tbtnMyPuzzles_MyPuzzles)
			{
				_selectedDeleteType = enDeleteType.puzzles;
			}
			else if (button == _tbtnMyPuzzles_Collections)
			{
				_selectedDeleteType = enDeleteType.collections;
			}
			else if (button == _tbtnMyPuzzles_InProgress)
			{
				_selectedDeleteType = enDeleteType.inprogress;
			}
			_reloadData();
			_buildMyPuzzles(button != _tbtnMyPuzzles_MyPuzzles);
			_buildMyCollections(button != _tbtnMyPuzzles_Collections);
			_buildInProgress(button != _tbtnMyPuzzles_InProgress);
			_turnEditMode(edit: false);
		}

		private void _processLoadings()
		{
			// Each section is rebuilt in full while its data is still loading, so placeholders
			// show the current progress.
			if (!_loMain.loaded)
			{
				_buildMainDiscover(only_clear: false);
				_buildDailyList(only_clear: false);
				BuildCategories(only_clear: false);
			}
			if (!_loCategory.loaded && _loCategory.loading)
			{
				BuildCategoryContent(only_clear: false);
			}
			if (!_loCollection.loaded && _loCollection.loading)
			{
				// The collection loader is advanced here, and the collection list is rebuilt only
				// while no specific collection is active.
				_loCollection.update();
				if (_activeCollection == null)
				{
					_buildCollection(only_clear: false, _isActiveCollectionCategory);
				}
			}
			if (!_loDaily.loaded && _loDaily.loading)
			{
				_buildDailyContent(only_clear: false);
			}
		}
	}
}
