/*
 * Builds the Discover tab and the Daily month list from the JSON held by the main loader
 * `_loMain`, and carries out the delete confirmation for items picked in My Puzzles edit mode.
 * Both builders empty their scroll first and stop early when their root is hidden or only a clear
 * was asked for. They then refresh the loader and switch the loading, failed and list views before
 * parsing anything. Discover turns each entry of store.filters into a horizontal snapping
 * sub-scroll of pooled cells, with spacer items for padding. Daily adds one row per yyyymm month,
 * with optional year headers and completion counters, and can auto-open the default month.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using TALNOZOCore;
using InAppPurchasingEx;

using TALNOZOCorePlugin;

namespace MainScene
{
	public partial class Processor : MonoBehaviour, GSSceneLoader.IHandler, GSButton.IHandler, GSScrollCtrl.IHandler, ViewController.IHandler, AdsManagerOld.IHandler, GSPopupManager.IHandler
	{
		/// <summary>
		/// Rebuilds the Discover list from `_loMain`. With only_clear set, or with `_rootDiscover`
		/// inactive, the method stops right after clearing, so the list is left empty.
		/// </summary>
		void _buildMainDiscover(bool only_clear)
		{
			// Clearing runs before any early return, so every call leaves the list either empty or
			// rebuilt from scratch, never with sections appended twice.
			_scrollMainDiscover.clear();
			if (!_rootDiscover.activeSelf)
				return;
			if (only_clear)
				return;

			// The loader is refreshed here so that the loaded, loading and content values read
			// below are current.
			_loMain.update();

			_loadingMainDiscover.gameObject.SetActive(!_loMain.loaded && _loMain.loading);
			_scrollMainDiscover.gameObject.SetActive(_loMain.loaded && _loMain.content != IntPtr.Zero);

			_failedMainDiscover.setActive(_loMain.loaded && _loMain.content == IntPtr.Zero);
			// The final scroll visibility is the opposite of the failed view, and it replaces the
			// value set two lines above; while still loading, the failed view is off, so the
			// scroll is active.
			_scrollMainDiscover.gameObject.SetActive(!_failedMainDiscover.gameObject.activeSelf);

			// Without parsed content there is nothing to add, and the spinner or the failed view
			// stays visible.
			if (!_loMain.loaded || _loMain.content == IntPtr.Zero)
				return;

#region --- parse ---
			var main = new EBRJson(_loMain.content);
			var store = main["store"];
			var filters = store["filters"];
#endregion
			// Every section below is laid out against this one width taken from the outer scroll.
			float width = _scrollMainDiscover.size.x;

			// Holds the divider line of the most recent pictures or collections section, so that
			// it can be hidden after the loop.
			GSColorMesh lastLine = null;

#region --- title ---
			// The title view is a fixed object, not a pooled one, and it is always the first item
			// of the list.
			_vcTitleMainDiscover.setSpace(_spaceLeftRight);
			_vcTitleMainDiscover.layout.layoutChilds(width, _vcTitleMainDiscover.layout.dHeight.getActual());
			_scrollMainDiscover.addItem(_vcTitleMainDiscover.gameObject, _vcTitleMainDiscover.layout.dHeight.getActual());
#endregion

			float spaceLine = 0;
			// spaceLine is subtracted from `_spaceLeftRight` for section spacing on phones;
			// tablets override that spacing with 18pt further on.
			spaceLine = _isPhone ? 0f : 0.1f;
			for (int i = 0; i < filters.count; ++i)
			{
				var filter = filters[i];
				string type = filter["type"].asString;

				if (type == "featured")
				{
					AdsManagerOld.potentialNative("discoverFeatured");
#region --- featured ---
					float featuredSectionHeight = 380;
					// Phone rows are 360pt high and tablet rows 340pt; GameUtils.PT converts
					// points to scroll units.
					featuredSectionHeight = _isPhone ? 360 : 340;

					// The outer cell is added first, the pooled section is instantiated under its
					// transform, and then it is registered with the cell through addPooledItem.
					var featuredSection = _scrollMainDiscover.addInstantiateItem(featuredSectionHeight * GameUtils.PT);
					GameObject instFeaturedSection = _poolFeaturedSection.instantiatePool(featuredSection.gobj.transform, Vector3.zero);
					var featuredSectionPoolItem = instFeaturedSection.GetComponent<GSInstantiatePoolItem>();
					featuredSection.addPooledItem(featuredSectionPoolItem);
					var actualSection = instFeaturedSection.GetComponent<FeaturedSection>();
					// The width must be set before layoutChilds, because the layout reads
					// dWidth.defaultValue.
					actualSection.layout.dWidth.defaultValue = width; 
					actualSection.layout.layoutChilds();
					// The inner scroll takes its cells from `_poolFeaturedItems`, snaps to items
					// and reports its events to this processor.
					actualSection.scroll.poolItems = _poolFeaturedItems;
					actualSection.scroll.flags = (int)GSScrollCtrl.FLAGS.SNAP;
					actualSection.scroll.handler = this;
					var featuredItems = filter["items"];
					// Leading spacer of `_spaceLeftRight`, matched by the trailing spacer added
					// after the loop.
					actualSection.scroll.addItem(null, _spaceLeftRight);
					// nextPictures is built once from the whole featured list and handed to each
					// item's link.
					var nextPictures = _buildNextPictures(featuredItems, "discover", EBRIPictures.Picture.Category1.regular, "featured", 0, "discoverFeatured");
					for (int j = 0; j < featuredItems.count; ++j)
					{
						{
							float spaceBetweenPicturesInSection = GameUtils.device(32, 32, 32, 32, 32) * GameUtils.PT; 

							// Gaps go only between items (phone 28pt, tablet 12pt), and the shared
							// T1–T5 scroll values are applied inside this branch.
							if(j > 0)
							{
								if(_isPhone) 
								{
									spaceBetweenPicturesInSection = 28 * GameUtils.PT;
								}
								else 
								{
									spaceBetweenPicturesInSection = 12 * GameUtils.PT;
								}
								actualSection.scroll.addItem(null, spaceBetweenPicturesInSection);
								SetScrollParameters(actualSection.scroll);
							}
						}

						var featured = featuredItems[j];
						// A missing or non-string ltype becomes an empty string, which skips the
						// save lookup.
						var ltype = featured["ltype"].isString ? featured["ltype"].asString : string.Empty;
						TALNOZOInProgress.Item foundSave = null;
						// For picture or inapp links, the first save whose picture has the same
						// spicture_id is handed to `_parseLink`; otherwise null is passed.
						if (ltype == "picture" || ltype == "inapp")
						{
							var feature_picture_id = featured["picture_id"].asInt;
							foreach (var save in _saves.items)
							{
								if (save.picture != null && save.picture.spicture_id == feature_picture_id)
								{
									foundSave = save;
									break;
								}
							}
						}

						int itemSize = 484;
						// Featured cells are 470pt wide on phones and 484pt on tablets.
						itemSize = _isPhone ? 470 : 484;
						var featuredCell = actualSection.scroll.addInstantiateItem(itemSize * GameUtils.PT);
						var item = featuredCell.gobj.GetComponent<FeaturedItem>();
						item.iconPicture.isPressedColor = true;
						item.iconPicture.pressedSprites = null;
						item.iconPicture.thSprite.priority = 101;
						TALNOZOCore.Processor.shared.loadSpriteUrl(item.iconPicture.thSprite, featured["ficon"].asString, null);
						item.iconPicture.button.values = _parseLink(featured, null, foundSave, nextPictures);
						// Extra keys are added to the dictionary returned by `_parseLink`; both
						// events receive the 1-based position j+1.
						item.iconPicture.button.values["link_sprite_null"] = true;
						item.iconPicture.button.values["event1"] = _event4featured1(featured, j+1);
						item.iconPicture.button.values["event2"] = _event4featured2(featured, j+1);
						item.initializeLabel(featured["label"]);
						item.initializeDDay(featured["dday"]);
						// Tablets lay the icon out at 484×310pt; phones at (470+8)=478×276pt.
						if (!_isPhone)
						{
							int featuredWidth = _isPhone ? itemSize+8 : itemSize;
							int featuredHeight = 310;
							item.iconPicture.layout.layoutChilds(featuredWidth * GameUtils.PT, featuredHeight * GameUtils.PT);
						}
						else
						{
							int featuredWidth = _isPhone ? itemSize+8 : itemSize;
							int featuredHeight = _isPhone ? 276 : 280;
							item.iconPicture.layout.layoutChilds(featuredWidth * GameUtils.PT, featuredHeight * GameUtils.PT);
						}
					}
					actualSection.scroll.addItem(null, _spaceLeftRight);
					actualSection.scroll.scrollTo(actualSection.scroll.firstItem, false);
#endregion
				}
				else if (type == "pictures")
				{
#region --- picturesSection ---
					// The section is instantiated under the pool's transform first, because the
					// outer cell height comes from layout.cheight, which exists only after
					// setSpace and layoutChilds. It is then reparented into the cell.
					GameObject instPicturesSection = _poolPicturesSection.instantiatePool(_poolPicturesSection.transform, Vector3.zero);
					var pitem = instPicturesSection.GetComponent<GSInstantiatePoolItem>();
					var actualPicturesSection = instPicturesSection.GetComponent<PicturesSection>();
					actualPicturesSection.layout.dWidth.defaultValue = width; 
					// On phones the spacing is `_spaceLeftRight` minus spaceLine; on tablets it is
					// always 18pt.
					float spacePicturesSection = _spaceLeftRight - spaceLine;
					if (!_isPhone)
						spacePicturesSection = 18 * GameUtils.PT;
					actualPicturesSection.setSpace(spacePicturesSection);
					actualPicturesSection.layout.layoutChilds();

					string sectionName = filter["name"].asString;
					// For pt-PT and pt-BR only, sections whose event_name contains popular (or
					// new_puzzles in pt-BR) get a fixed title; every other case keeps filter name.
					if (GameUtils.app_localization == "pt-PT")
					{
						if (filter["event_name"].asString.Contains("popular"))
							sectionName = "Os Puzzles Mais Populares";
					}
					if (GameUtils.app_localization == "pt-BR")
					{
						if (filter["event_name"].asString.Contains("popular"))
							sectionName = "Quebra-cabeças mais Populares";
						if (filter["event_name"].asString.Contains("new_puzzles"))
							sectionName = "Novos Quebra-cabeças";
					}
					actualPicturesSection.textName.text = sectionName;
	
					var sectionit = _scrollMainDiscover.addInstantiateItem(actualPicturesSection.layout.cheight);

					instPicturesSection.transform.parent = sectionit.gobj.transform;
					instPicturesSection.transform.localPosition = Vector3.zero;

					sectionit.addPooledItem(pitem);

					actualPicturesSection.scroll.poolItems = _poolPictures;
					actualPicturesSection.scroll.flags = (int)GSScrollCtrl.FLAGS.SNAP;
					actualPicturesSection.scroll.handler = this;
					var pictures = filter["items"];

					actualPicturesSection.scroll.addItem(null, _spaceLeftRight); // spaceLeftRight = left padding

					var nextPictures = _buildNextPictures(pictures, "discover", EBRIPictures.Picture.Category1.regular, "filter", filter["fid"].asInt, filter["event_name"].asString);

					// Unlike the featured branch, the shared scroll values are applied once,
					// before any item is added.
					SetScrollParameters(actualPicturesSection.scroll);

					// j walks every item while k counts only the items shown, so number_x is the
					// 1-based position among displayed icons; items whose ex is nonzero are
					// skipped.
					for (int j = 0, k = 0; j < pictures.count; ++j)
					{
						var picture = pictures[j];

						if (picture["ex"].asInt != 0)
							continue;

						if (actualPicturesSection.scroll.itemsCount > 0)
						{
							// The gap before each icon is 22pt on phones and 16pt on tablets.
							float spaceBetweenPicturesInSection = _isPhone ? 20 : 32;
							spaceBetweenPicturesInSection = _isPhone ? 22 : 16;
							actualPicturesSection.scroll.addItem(null, spaceBetweenPicturesInSection * GameUtils.PT);
						}
						// Icons are square: 228pt on phones and 175pt on tablets.
						float itemSizeNewOld = _isPhone ? 228 : 175;
						var iconPicture = actualPicturesSection.scroll.addInstantiateItem(itemSizeNewOld * GameUtils.PT).gobj.GetComponent<IconPicture>();
						iconPicture.layout.layoutChilds(itemSizeNewOld * GameUtils.PT, itemSizeNewOld * GameUtils.PT);
						iconPicture.thSprite.priority = 100;
						TALNOZOCore.Processor.shared.loadSpriteUrl(iconPicture.thSprite, picture["icon"].asString, null);
						// `_buildLabel` returns a save for this picture, which is then passed into
						// the link values.
						var save = _buildLabel(iconPicture, picture);
						iconPicture.updateLabel(false);
						iconPicture.button.values = _parseLink(picture, null, save, nextPictures);

						{
							// number_y is the filter index i, which counts every filter type,
							// including featured ones.
							iconPicture.button.values["event1"] =
								TALNOZOEvent.create("discover_section_itemTap").param<string>("type", filter["event_type"].asString).param<int>("number_x", ++k).param<int>("number_y", i).param<int>("id", _event_content_id(picture));
						}
					}
					actualPicturesSection.scroll.addItem(null, _spaceLeftRight);
					actualPicturesSection.scroll.scrollToLastOffset();
					// lastLine changes only when this section has a line, so an earlier section's
					// line may remain the one hidden at the end.
					if (actualPicturesSection.line != null)
						lastLine = actualPicturesSection.line;
					{
						// The "see all" button opens the filter by fid and uses sectionName, so
						// the Portuguese override carries over.
						actualPicturesSection.btnMore.values = new Dictionary<string, object>() { { "ltype", "filter" }, { "filter", filter["fid"].asInt }, { "name", sectionName },
							{"event1", TALNOZOEvent.create("discover_section_seeAll").param<string>("type", filter["event_type"].asString).param<int>("number_y", i)}
						};
					}
#endregion
				}
				else if (type == "collections")
				{
#region --- collectionsSection ---
					// Collections reuse the PicturesSection prefab and pool, but fill its scroll
					// from `_poolCollectionsItems`.
					GameObject instPicturesSection = _poolPicturesSection.instantiatePool();
					var pitem = instPicturesSection.GetComponent<GSInstantiatePoolItem>();
					var actualPicturesSection = instPicturesSection.GetComponent<PicturesSection>();
					float spacePicturesSection = _spaceLeftRight - spaceLine;
					if (!_isPhone)
						spacePicturesSection = 18 * GameUtils.PT;
					actualPicturesSection.setSpace(spacePicturesSection);
					actualPicturesSection.layout.dWidth.defaultValue = width; 
					actualPicturesSection.layout.layoutChilds();
					actualPicturesSection.textName.text = filter["name"].asString;
					var sectionit = _scrollMainDiscover.addInstantiateItem(actualPicturesSection.layout.cheight);

					instPicturesSection.transform.parent = sectionit.gobj.transform;
					instPicturesSection.transform.localPosition = Vector3.zero;

					sectionit.addPooledItem(pitem);

					actualPicturesSection.scroll.poolItems = _poolCollectionsItems;
					actualPicturesSection.scroll.flags = (int)GSScrollCtrl.FLAGS.SNAP;
					actualPicturesSection.scroll.handler = this;
					var pictures = filter["items"];
					actualPicturesSection.scroll.addItem(null, _spaceLeftRight); // spaceLeftRight = left padding
					var nextPictures = _buildNextPictures(pictures, "discover", EBRIPictures.Picture.Category1.regular, "filter", filter["fid"].asInt, filter["event_name"].asString);
					int k = 0;
					SetScrollParameters(actualPicturesSection.scroll);
					for (int j = 0; j < pictures.count; ++j)
					{
						var collection = pictures[j];
						// One inapp id and every item with a nonzero ex are left out, and neither
						// kind advances k.
						if (collection["inapp"].asString == "jigsaw_mountains_collection_1")
							continue;

						if (collection["ex"].asInt != 0)
							continue;

						if (actualPicturesSection.scroll.itemsCount > 0)
						{
							float spaceBetweenPicturesInSection = _isPhone ? 22 : 32;
							spaceBetweenPicturesInSection = _isPhone ? 22 : 16;
							actualPicturesSection.scroll.addItem(null, spaceBetweenPicturesInSection * GameUtils.PT);
						}
						// The final cell sizes are 478×228pt on phones and 360×175pt on tablets;
						// the width is the cell's extent in the horizontal scroll.
						int itemWidthNewOld = _isPhone ? 478 : 308;
						int itemHeightNewOld = _isPhone ? 228 : 136;
						itemWidthNewOld = _isPhone ? 478 : 360;
						itemHeightNewOld = _isPhone ? 228 : 175;
						var collectionItem = actualPicturesSection.scroll.addInstantiateItem(itemWidthNewOld * GameUtils.PT).gobj.GetComponent<CollectionItem>();
						collectionItem.iconPicture.thSprite.priority = 100;
						TALNOZOCore.Processor.shared.loadSpriteUrl(collectionItem.iconPicture.thSprite, collection["icon"].asString, null);
						collectionItem.updateLabel();
						collectionItem.iconPicture.button.values = _parseLink(collection, null, null, nextPictures);

						{
							// k is incremented here, before the ltype check, so non-collection
							// items are numbered as well.
							collectionItem.iconPicture.button.values["event1"] =
								TALNOZOEvent.create("discover_section_itemTap").param<string>("type", filter["event_type"].asString).param<int>("number_x", ++k).param<int>("number_y", i).param<int>("id", _event_content_id(collection));
						}

						// Title text
						collectionItem.tText.text = localizedField(collection["messages"]);
						collectionItem.iconPicture.layout.layoutChilds(itemWidthNewOld * GameUtils.PT, itemHeightNewOld * GameUtils.PT);
						collectionItem.iconPicture.layout.layoutChilds(itemWidthNewOld * GameUtils.PT, itemHeightNewOld * GameUtils.PT);

						// handling for collection price
						if (collection["ltype"].asString != "collection")
							continue;

						// When `_collections` has no entry for this id, the item is locked, and
						// the store id and price are set only for the ab_subs_out or default
						// subscription group.
						var info = _collections.byid(collection["collection_id"].asInt);
						if (info == null)
						{
							if (collectionItem != null)
							{
								collectionItem.IsLocked = true;

								var subsGroup = PuzzlesAbSubscriptionManager.SubsGroup;
								if (subsGroup == AbSubscribtionKey.ab_subs_out || subsGroup == default(AbSubscribtionKey))
								{
									collectionItem.iconPicture.storeId = collection["inapp"].asString;
									collectionItem.iconPicture.StoreProperty = _store;
									collectionItem.price = GetPrice(collection, true);
								}
							}
						}
					}
					actualPicturesSection.scroll.addItem(null, _spaceLeftRight);
					actualPicturesSection.scroll.scrollToLastOffset();
					// Unlike the pictures branch, this assignment is unconditional, so lastLine
					// may become null here.
					lastLine = actualPicturesSection.line;
					{
						actualPicturesSection.btnMore.values = new Dictionary<string, object>() { { "ltype", "filter" }, { "filter", filter["fid"].asInt }, { "name", filter["name"].asString },
							{"event1", TALNOZOEvent.create("discover_section_seeAll").param<string>("type", filter["event_type"].asString).param<int>("number_y", i)}
						};
					}
#endregion
				}
			}

			// Hides the divider under the final section.
			if (lastLine != null)
				lastLine.gameObject.SetActive(false);

			_scrollMainDiscover.scrollToLastOffset();
		}

		/// <summary>
		/// Copies the five T values from `_scrollParameters`, so every inner scroll that receives
		/// them shares the same tuning.
		/// </summary>
		private void SetScrollParameters(GSScrollCtrl scroll)
		{
			scroll.T1 = _scrollParameters.T1;
			scroll.T2 = _scrollParameters.T2;
			scroll.T3 = _scrollParameters.T3;
			scroll.T4 = _scrollParameters.T4;
			scroll.T5 = _scrollParameters.T5;

		}

		/// <summary>
		/// Logs the selection count, deletes each selected entry according to its ltype and logs a
		/// per-type event, then resets edit selection and rebuilds the My Puzzles tabs.
		/// </summary>
		public void ConfirmDeletePopover()
		{
			TALNOZOEvent.create("mp_" + _eventMyPuzzlesTabName() + "_deleteConfirm").param<int>("count", _editSelected.Count).log();
			foreach (var item in _editSelected)
			{
				// Entries are dictionaries keyed by ltype; unknown ltypes are ignored, and save
				// deletions log no event.
				string ltype = item["ltype"] as string;
				if (ltype == "ipicture")
				{
					var picture = item["ipicture"] as EBRIPictures.Picture;
					TALNOZOPlugin.talnozoPictureDelete(picture.internal_id);
					TALNOZOEvent.create("puzzle_deleted")
						.param<int>("id", picture.spicture_id)
						.param<string>("solved", picture.isCompleted ? "true" : "false").param<string>("category", picture.event_category).log();
				}
				else if (ltype == "save")
				{
					var save = item["save"] as TALNOZOInProgress.Item;
					TALNOZOPlugin.talnozoSaveDelete(save.save_id, false);
				}
				else if (ltype == "collection-game")
				{
					var collection = item["collection"] as TALNOZOCollections.Collection;
					TALNOZOPlugin.talnozoCollectionDelete(collection.collection_id);
					// solved starts true and becomes false on the first incomplete picture of that
					// collection; the scan reads `_pictures` before `_reloadData` is called below.
					bool solved = true;
					foreach (var pic in _pictures.pictures)
					{
						if (pic.collection_id == collection.collection_id && !pic.isCompleted)
						{
							solved = false;
							break;
						}
					}
					TALNOZOEvent.create("collection_deleted")
						.param<int>("id", collection.collection_id)
						.param<string>("solved", solved ? "true" : "false").param<string>("category", collection.event_category).log();
				}
			}
			// Both selection sets are emptied before the reload and rebuild.
			_editSelected.Clear();
			_previousEditSelected.Clear();
			_reloadData();
			// Each tab receives only_clear=true unless it is the selected one, so only the visible
			// tab is repopulated.
			_buildMyPuzzles(_myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_MyPuzzles);
			_buildMyCollections(_myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_Collections);
			_buildInProgress(_myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_InProgress);
			_updateEditSelectors();
			_turnEditMode(false);
		}

		/// <summary>
		/// Parses `_loMain.content` on every call and returns its daily node, without the loaded or
		/// content checks the builders make.
		/// </summary>
		public EBRJson GetDailyJson()
		{
			EBRJson main = new EBRJson(_loMain.content);
			return main["daily"];
		}

		/// <summary>
		/// Rebuilds the Daily month list; it stops after clearing when both `_rootDaily` and
		/// `_rootDailyEmpty` are inactive, or when only_clear is set.
		/// </summary>
		private void _buildDailyList(bool only_clear)
		{
			_scrollDaily.clear();

			if (!_rootDaily.activeSelf && !_rootDailyEmpty.activeSelf)
				return;
			if (only_clear)
				return;

			_loMain.update();

			// The real root is shown only when content exists; otherwise the empty root takes its
			// place.
			_rootDaily.SetActive(_loMain.loaded && _loMain.content != IntPtr.Zero);
			_rootDailyEmpty.SetActive(!_rootDaily.activeSelf);

			_loadingDaily.gameObject.SetActive(!_loMain.loaded && _loMain.loading);

			_failedDaily.setActive(_loMain.loaded && _loMain.content == IntPtr.Zero);
			_scrollDaily.gameObject.SetActive(!_failedDaily.gameObject.activeSelf);

			if (!_loMain.loaded || _loMain.content == IntPtr.Zero)
				return;

			// daily.months holds yyyymm integers, and daily.default names the month to pre-select.
			var main = new EBRJson(_loMain.content);
			var daily = main["daily"];

			float width = _scrollDaily.size.x;

			if (_vcTitleDaily != null)
			{
				_vcTitleDaily.setSpace(0.32f);
				// Rounds the title height up to whole title rows: with dHeight 0.5 and text height
				// 1.2, (int)2.4+1=3 rows gives h=1.5.
				float h = _vcTitleDaily.layout.dHeight.getActual() * ((int)(_vcTitleDaily.title.textSize.y / _vcTitleDaily.layout.dHeight.getActual()) + 1);
				_vcTitleDaily.layout.layoutChilds(width, h);
				_scrollDaily.addItem(_vcTitleDaily.gameObject, h);
				// The header height left below the title is cut down to its remainder modulo 0.88:
				// with a header of 2.5 and h=1.5, line=1.0, so a 0.12 spacer is added.
				float line = _dailyContentHeader.layout.dHeight.getActual() - h;
				if (line > 0) {
		line -= ((int)(line / 0.88f)) * 0.88f;
		_scrollDaily.addItem(null, line);
				}
			}

			int lastYear = 0;
			bool hasYears = false;
			var months = daily["months"];
			// The first pass only decides hasYears, which is true once two months differ in
			// two-digit year: 202312 gives (2023)%100=23.
			for (int i = 0; i < months.count; ++i)
			{
				int yyyymm = months[i].asInt;
				int y = (yyyymm / 100) % 100;
				if (lastYear == 0)
					lastYear = y;
				else if (y != lastYear)
				{
					hasYears = true;
					break;
				}
			}

			GSButton bestScrollButton = null;
			GSScrollCtrl.Item scrollItem = null;
			var dailyPopup = GameObject.FindObjectOfType<DailyPopupUgui>();

			// lastYear is reset so the second pass adds headers from the first month on.
			lastYear = 0;

			for (int i = 0; i < months.count; ++i)
			{
				int yyyymm = months[i].asInt;
				int m = yyyymm % 100;
				int y = (yyyymm/100) % 100;

				// A year header is added at each change of year, but only when hasYears is set; a
				// 0.48 gap precedes every header except the first.
				if (y != lastYear)
				{
					if (hasYears)
					{
						if (lastYear != 0)
							_scrollDaily.addItem(null, 0.48f);

						var goHeaderItem = _poolDailyGroupHeader.instantiatePool();
						var it = goHeaderItem.GetComponent<CategoryItem>();
						it.layout.layoutChilds(width, it.layout.dHeight.getActual());
						// The two-digit year is prefixed with 20, so 23 shows as 2023.
						it.tName.text = string.Format("20{0}", y);
						var sh = _scrollDaily.addItem(goHeaderItem, it.layout.dHeight.getActual());
						sh.addPooledItem(goHeaderItem.GetComponent<GSInstantiatePoolItem>());
					}
					lastYear = y;
				}

				float dailyItemHeight = 0.88f;
				dailyItemHeight = 1.06f;
				var si = _scrollDaily.addInstantiateItem(dailyItemHeight);
				var item = si.gobj.GetComponent<CategoryItem>();
				item.layout.layoutChilds(width, si.size);

				var btn = si.gobj.GetComponent<GSButton>();
				// The button carries the month, its localized name and whether it equals
				// daily.default; event1 is added for every row but the first, with a month string
				// such as 2023-05.
				btn.values = new Dictionary<string, object>() { { "ltype", "dmonth" }, { "dmonth", yyyymm }, { "name", TALNOZOPlugin.talnozoLocalizedDate(m * 100, true) }, { "default", (daily["default"].asInt == yyyymm) } };
				if (i >= 1)
					btn.values["event1"] = TALNOZOEvent.create("daily_prevMonth").param<string>("month", string.Format("20{0}-{1:00}", y, m));

				item.tName.text = TALNOZOPlugin.talnozoLocalizedDate(m * 100, true);
				item.cmSelected.gameObject.SetActive(yyyymm == _activeDailyMonth);
				item.tName.color = yyyymm == _activeDailyMonth ? Color.black : Color.black;

				// completed is compared with the length of month m to choose between three states.
				int completed = TALNOZOPlugin.talnozoGetDailyCompleted(yyyymm);
				int daysMonthCount = DateTime.DaysInMonth(y, m);

				bool isOpenThisTime = false;

				// No completed days hides both the mark and the counter; all days shows the mark;
				// anything in between shows the localized counter, filled with completed and
				// total, for example 12 and 31.
				if (completed > 0)
				{
					if (completed >= daysMonthCount)
					{
						isOpenThisTime = true;
						item.gobjDailyMark.SetActive(true);
						item.tDailyCounter.gameObject.SetActive(false);
					}
					else
					{
						item.gobjDailyMark.SetActive(false);
						item.tDailyCounter.gameObject.SetActive(true);

						string completedCounter = string.Empty;
						completedCounter = AndroidLocalizedJava.instance.GetLocalizedJava("daily_days_count");
						item.tDailyCounter.text = string.Format(completedCounter, completed, daysMonthCount);
					}
				}
				else
				{
					item.gobjDailyMark.SetActive(false);
					item.tDailyCounter.gameObject.SetActive(false);
				}

				// The first row is the fallback choice, and any row matching daily.default
				// replaces it.
				if (bestScrollButton == null || daily["default"].asInt == yyyymm)
				{
					bestScrollButton = btn;
					scrollItem = si;
				}

				// On phones the daily popup gets each month with its index i and button as well.
				if(_isPhone && dailyPopup != null)
				{
					dailyPopup.FillMonth(i ,m, completed, daysMonthCount, isOpenThisTime, TALNOZOPlugin.talnozoLocalizedDate(m * 100, true), y, btn);
				}
			}
			_scrollDaily.scrollToLastOffset();
			// Auto-opening happens only when no month is active yet: the list scrolls to the
			// chosen row, its click is sent through buttonClick, and shouldWaitForDaily is
			// cleared.
			if (this._activeDailyMonth == 0 && bestScrollButton != null && (GameUtils.device<bool>(true, true))) {
				_scrollDaily.scrollTo(scrollItem, false);
				buttonClick(bestScrollButton);
				shouldWaitForDaily = false;
			}
			// The popup is given hasYears after every month has been filled in.
			if (dailyPopup != null)
				dailyPopup.InitializeMonths(hasYears);
		}
	}
}
