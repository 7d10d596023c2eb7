/*
 * Routes every tap in the main scene through one method, buttonClick, which tests the tapped
 * handler against a fixed, ordered chain of candidates; the first match wins. The chain runs
 * through the store tabs, the sub view controllers and the My Puzzles controls, then the
 * empty-screen retry buttons and the popups. Any other GSButton is dispatched on the "ltype"
 * string stored in its values. Picture taps prepare _popupGameSettings and _subPopup with the same
 * texture, id, nextPictures and inapp before OpenSettingsPopup runs. Paid pictures go through
 * OnNotSafe, which chooses between downloading, buying and the subscription screen according to
 * PuzzlesAbSubscriptionManager.SubsGroup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using SimpleJSON;
using TALNOZOLib;
using TALNOZOCore;
using TALNOZOExtras;

namespace MainScene {
public partial class Processor: MonoBehaviour, GSSceneLoader.IHandler, GSButton.IHandler, GSScrollCtrl.IHandler, ViewController.IHandler, AdsManagerOld.IHandler, GSPopupManager.IHandler {

  /// <summary>
  /// Several branches call buttonClick again with another button, so that button's own branch runs
  /// with its ad placement, events and loads. Each such call passes through the popup gate again.
  /// </summary>
  public virtual void buttonClick(GSTouchPerformer.IHandler button) {
    // While a uGUI popup is showing, taps are dropped unless _forse is set.
    if (IsUguiPopupShowed() && !_forse) {
      return;
    }

    // A destroyed banner triggers one relayout, and the flag is cleared so the next click does not
    // repeat it.
    if(_isBannerDestroyed){
      GetComponent<GSLayoutV2>().layoutChilds();
      _isBannerDestroyed = false;
    }

    // _forse is reset on every pass that gets past the gate, so it lets through only this one
    // click.
    _forse = false;

    // Filled by _isButton below when the More button matches, then sent as the "from" parameter.
    var eventFrom = "";
    // The Discover, Daily and Categories tabs follow the same steps: interstitial placement,
    // native ad update allowed, event, reload of main content, tab switch and screen name.
    if (button == _tbtnDiscover.button.asHandler) {
      AdsManagerOld.shared.placementShow("tab_discover", AdsManagerOld.PlacementInterstitial);
      AdsManagerOld.allowUpdateNative = true;

      TALNOZOEvent.create("tab_discover").log();

      _loMain.load(TALNOZOPlugin.talnozoContentLoadMain());

      _onClickTabButton(button);
      SetScreennameToModule("tab_discover");
    } 
    else if (button == _tbtnDaily.button.asHandler) {
      AdsManagerOld.shared.placementShow("tab_daily", AdsManagerOld.PlacementInterstitial);
      AdsManagerOld.allowUpdateNative = true;

      TALNOZOEvent.create("tab_daily").log();

      _loMain.load(TALNOZOPlugin.talnozoContentLoadMain());

      _onClickTabButton(button);
      SetScreennameToModule("tab_daily");
    } 
    else if (button == _tbtnCategories.button.asHandler) {
      AdsManagerOld.shared.placementShow("tab_categories", AdsManagerOld.PlacementInterstitial);
      AdsManagerOld.allowUpdateNative = true;

      TALNOZOEvent.create("tab_categories").log();

      _loMain.load(TALNOZOPlugin.talnozoContentLoadMain());

      _onClickTabButton(button);
      SetScreennameToModule("tab_categories");
    }
    else if (button == _tbtnMyPuzzles.button.asHandler) {
      // Unlike the other three tabs, this one does not reload main content. Its event name
      // "tab_myPuzzles" also differs in case from the placement name "tab_mypuzzles".
      AdsManagerOld.shared.placementShow("tab_mypuzzles", AdsManagerOld.PlacementInterstitial);
      AdsManagerOld.allowUpdateNative = true;

      TALNOZOEvent.create("tab_myPuzzles").log();

      _onClickTabButton(button);
      SetScreennameToModule("tab_myPuzzles");
    }
    else if (_vcCategoryCollection.ButtonClick(button)) {
      // The extra event is logged only for the back button of the category collection screen.
      if (button == _vcCategoryCollection._btnBack.button.asHandler) {
        TALNOZOEvent.create("categories_collectionPreview_back").log();
      }
    } 
    else if (_vcCategoryContent.ButtonClick(button)) {
      if (button == _vcCategoryContent._btnBack.button.asHandler) {
      }
    } 
    else if (_vcFilter.ButtonClick(button)) { 
    }
    else if (_vcCollection.ButtonClick(button)) {
    }
    else if (button == _tbtnMyPuzzles_MyPuzzles.button.asHandler) {
      // These are the three sub-tabs inside My Puzzles. Each logs its own event and then selects
      // itself through _onClickTabMyPuzzlesButton.
      TALNOZOEvent.create("mp_puzzles").log();
      _onClickTabMyPuzzlesButton(_tbtnMyPuzzles_MyPuzzles);
    }
    else if (button == _tbtnMyPuzzles_Collections.button.asHandler) {
      TALNOZOEvent.create("mp_collections").log();
      _onClickTabMyPuzzlesButton(_tbtnMyPuzzles_Collections);
    }
    else if (button == _tbtnMyPuzzles_InProgress.button.asHandler) {
      TALNOZOEvent.create("mp_progress").log();
      _onClickTabMyPuzzlesButton(_tbtnMyPuzzles_InProgress);
    }

    else if (button == _btnDeleteCancel.button.asHandler) {
      // The event name includes the current sub-tab, for example "mp_" + name + "_deleteCancel".
      TALNOZOEvent.create("mp_" + _eventMyPuzzlesTabName() + "_deleteCancel").log();
      _turnEditMode(false);
    }
    else if (button == _btnPhoto.asHandler) {
      // The own-picture settings are loaded with an empty NextPictures and a null inapp, so
      // nothing from an earlier preview carries over.
      _popupGameSettings.loadOwn();
      _popupGameSettings.nextPictures = new NextPictures();
      _popupGameSettings.inapp = null;

      OpenSettingsPopup(_popupGameSettings.inapp,true);
    }
    else if (button == _btnDelete1.asHandler) {
      // The trash icon only turns edit mode on; deleting happens later through the
      // "confirm-delete" ltype.
      TALNOZOEvent.create("mp_" + _eventMyPuzzlesTabName() + "_deleteTrashIcon").log();
      _turnEditMode(true);
    }
    else if (button == _btnDelete2.asHandler) {
      // The count is the number of items selected when Delete is tapped, before the confirmation
      // popover appears.
      TALNOZOEvent.create("mp_" + _eventMyPuzzlesTabName() + "_deleteDelete").param<int>("count",_editSelected.Count).log();
      _confirmDeletePopover();
    }
    else if (_isButton(button, ref _btnMore, ref eventFrom)) {
      TALNOZOEvent.create("appbar_more").param<string>("from",eventFrom).log();
      // The Processor found in the scene is paused before the More popup animation plays.
      GSPauseObject.pause(Object.FindObjectOfType<Processor>().transform);

      // SetUpNewMessages is called only when the popup object carries an AndroidMorePopup
      // component.
      var androidPopup = _androidMorePopup.GetComponent<AndroidMorePopup>();
      if (androidPopup) {
        androidPopup.SetUpNewMessages();
      }
      
      _androidMorePopup.Play("fade_in_out_popup");
    }
    else if (button == _failedMainDiscover.tbtn.button.asHandler) {
      TALNOZOEvent.create("emptyScreen_cta").param<string>("placement",_failedMainDiscover.event_placement).log();
      // Tapping the tab again reruns the whole Discover tab branch, including the ad placement and
      // the content reload.
      buttonClick(_tbtnDiscover.button);
    }
    else if (button == _failedDaily.tbtn.button.asHandler) {
      TALNOZOEvent.create("emptyScreen_cta").param<string>("placement",_failedDaily.event_placement).log();
      buttonClick(_tbtnDaily.button);
    }
    else if (button == _failedDailyContent.tbtn.button.asHandler) {
      TALNOZOEvent.create("emptyScreen_cta").param<string>("placement",_failedDailyContent.event_placement).log();
      buttonClick(_tbtnDaily.button);
    } 
    else if (button == _failedCollection.tbtn.button.asHandler) {
      TALNOZOEvent.create("emptyScreen_cta").param<string>("placement",_failedCollection.event_placement).log();
      // The collection retries reload by _activeCollectionId in place instead of switching tabs,
      // then process the pending loads.
      _loCollection.load(TALNOZOPlugin.talnozoContentLoadCollection(_activeCollectionId));
      _processLoadings();
    }
    else if (button == _failedCategoryCollection.tbtn.button.asHandler) {
      TALNOZOEvent.create("emptyScreen_cta").param<string>("placement",_failedCategoryCollection.event_placement).log();
      _loCollection.load(TALNOZOPlugin.talnozoContentLoadCollection(_activeCollectionId));
      _processLoadings();
    } 
    else if (button == _failedCategories.tbtn.button.asHandler) {
      TALNOZOEvent.create("emptyScreen_cta").param<string>("placement",_failedCategories.event_placement).log();
      buttonClick(_tbtnCategories.button);
    }
    else if (button == _failedCategoryContent.tbtn.button.asHandler) {
      TALNOZOEvent.create("emptyScreen_cta").param<string>("placement",_failedCategoryContent.event_placement).log();
      // The category retry reloads the content of _activeCategory.
      _loCategory.load(TALNOZOPlugin.talnozoContentLoadCategory(_activeCategory));
      _processLoadings();
    }
    else if (button == _ctrlEmptyMyPuzzles.tbtn.button.asHandler || button == _ctrlEmptyInProgress.tbtn.button.asHandler) {
      if (button == _ctrlEmptyMyPuzzles.tbtn.button.asHandler) {
        TALNOZOEvent.create("emptyScreen_cta").param<string>("placement",_ctrlEmptyMyPuzzles.event_placement).log();
      }
      else if (button == _ctrlEmptyInProgress.tbtn.button.asHandler) {
        TALNOZOEvent.create("emptyScreen_cta").param<string>("placement",_ctrlEmptyInProgress.event_placement).log();
      }
      _vcDiscover.DismissAll();
      _loMain.load(TALNOZOPlugin.talnozoContentLoadMain());
      // The tab is switched through _onClickTabButton directly, not through buttonClick, so no
      // interstitial placement is shown on this path.
      _onClickTabButton(_tbtnDiscover.button);
    } 
    else if (button == _ctrlEmptyMyCollections.tbtn.button.asHandler) {
      TALNOZOEvent.create("emptyScreen_cta").param<string>("placement",_ctrlEmptyMyCollections.event_placement).log();
      // Both category flags are set before the tab switch and before _processLoadings runs.
      _shouldShowCategoryContent = true;
      _vcDiscover.DismissAll();
      _autoCategoryChooseCollections = true;
      _loMain.load(TALNOZOPlugin.talnozoContentLoadMain());
      _onClickTabButton(_tbtnCategories.button);
      _processLoadings();
    }
    else if (button == _tbtnDailyToday.button.asHandler) {
      // The daily_today event is logged only when _isPhone is false.
      if(!_isPhone){
        TALNOZOEvent.create("daily_today").log();
      }
      GSButton today = null;
      GSScrollCtrl.Item todayItem = null;
      // Every daily item is scanned without a break. If several buttons carry "default" true, the
      // last one wins.
      foreach (var item in _scrollDaily.items) {
        if (item.gobj == null) {
          continue;
        }
        
        GSButton itemButton = item.gobj.GetComponent<GSButton>();
        if (itemButton != null && itemButton.valueofs<bool>("default",false)) {
          today = itemButton;
          todayItem = item;
        }
      }
      
      // When a default item exists, it is scrolled into view with animation and then handled as if
      // tapped. When none exists, the tap does nothing.
      if (today != null) {
        _wasDailyTomorrowScrolled = false;
        _scrollDaily.scrollTo(todayItem,true);
        buttonClick(today.asHandler);
      }
    }
    else if (button == _btnMonthUGUI.button.asHandler) {
      // The month list opens only when no uGUI popup is showing. The banner is hidden and the
      // daily content is paused first.
      if (!IsUguiPopupShowed()) {
        AdsManagerOld.updateBannerVisible(false, true, false);
        GSPauseObject.pause(_vcDailyContent.transform);
        
        _dailyList.Play("show_popup");
      }
    }
    else if (_subPopup.buttonClick(button)) {
    }
    else if (_popupGameSettings.buttonClick(button)) {
    }
    else if (_popupInApp.buttonClick(button)) {
    }
    else if (_popupPopover.buttonClick(button)) {
    }
    else if (_popupPreivew.buttonClick(button)) {
      // After the preview popup consumes a tap, the status bar comes back. The banner returns only
      // if the placement is allowed and ads are not removed. This reverses what the
      // "mystery_preview" branch did on phones.
      TALNOZOPlugin.IsStatusBar = true;
      if (AdsManagerOld.shared.canShowPlacement() && !AdsManagerOld.adsRemoved) {
        AdsManagerOld.updateBannerVisible(true,true, false);
      }
    }
    else if(button as GSButton != null)
    {
      GSButton btn = (GSButton)button;
      {
        
        TALNOZOEvent event1 = btn.valueof<TALNOZOEvent>("event1",null);
        if (event1 != null) {
          event1.log();
        }
        
        TALNOZOEvent event2 = btn.valueof<TALNOZOEvent>("event2",null);
        if (event2 != null) {
          event2.log();
        }
        
        // A button without an "ltype" value, or with one not listed here, does nothing beyond the
        // two events.
        string ltype = btn.valueof<string>("ltype",null);
        if (ltype != null) {
          if (ltype == "spicture") {
            
            // In edit mode, store picture taps are ignored, apart from the events already logged.
            if (_editMode) {
              return;
            }


            // The purchase source is recorded before _savePopover, so it is already set when that
            // call returns true and handling stops.
            TALNOZOEvent.talnozoEventSet_store_puzzle_purchase_from(btn.valueof<string>("event_from", null), btn.valueof<string>("event_category", null));
            
            if (_savePopover(btn)) {
              return;
            }
            
            // When the button has no "spicture_id" value, the id is 0 and no local picture will
            // match it.
            int spicture_id = btn.valueofs<int>("spicture_id",0);
            EBRIPictures.Picture ipicture = null;
            
            // Data is reloaded before the search so that _pictures reflects the current library.
            // The search stops at the first picture with the same store id.
            _reloadData();
            
            for (int i=0; i<_pictures.pictures.Count; i++) {
              EBRIPictures.Picture pict = _pictures.pictures[i];
              if (pict.spicture_id == spicture_id) {
                ipicture = pict;
                break;
              }
            }
            
            // If this picture is already an active, completed mystery picture, the mystery popover
            // opens instead of the settings popup, unless "skip_mystery" is set.
            if (ipicture != null && ipicture.pState == enPictureState.active && ipicture.isCompleted && ipicture.isMystery && !btn.valueofs<bool>("skip_mystery", false)) {
                _mysteryPopover(ipicture, btn);
                return;
            }
            
            var saveFrom = btn.valueof<TALNOZOInProgress.Item>("event_from_save", null);
            if (saveFrom != null) {
              // The percent is floored to a multiple of 5. For example, completed 0.37 gives 37,
              // then 37/5 = 7, then 7*5 = 35.
              TALNOZOEvent.create("popup_inprogress_startNew").param<int>("percent", (((int)(saveFrom.completed*100))/5*5)).log();
            }
            else {
              string eventName = btn.valueof<string>("event_name",null);
              if (eventName != null) {
                TALNOZOEvent.create(eventName).log();
              }
              else {
                // Without a save or a custom event name, the generic preview tap is logged as
                // unpaid.
                TALNOZOEvent
                .create("store_puzzlePreview_tap")
                .param<int>("id", btn.valueofs<int>("spicture_id",0))
                .param<string>("from", btn.valueof<string>("event_from",null))
                .param<string>("category", btn.valueof<string>("event_category",null))
                .param<string>("type", btn.valueof<string>("event_picture_type",null))
                .param<string>("paid", "false")
                .log();
              }
            }
            
            // The download is started first. Both popups then wait on the same id, and a nonzero
            // "dday" marks the picture as daily.
            TALNOZOPlugin.talnozoSPictureDownload(spicture_id, btn.valueof<string>("jContent",null));
            
            // _popupGameSettings and _subPopup receive identical texture, id, nextPictures and a
            // null inapp, so either one shows consistent state.
            _popupGameSettings.setTempTexture(_tempSpriteOf(btn));
            _popupGameSettings.waitSPicture(spicture_id,true, btn.valueofs<int>("dday", 0) != 0);
            _popupGameSettings.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
            _popupGameSettings.inapp = null;

            _subPopup.setTempTexture(_tempSpriteOf(btn));
            _subPopup.waitSPicture(spicture_id,true, btn.valueofs<int>("dday", 0) != 0);
            _subPopup.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
            _subPopup.inapp = null;
            
            // inapp was just set to null, so the settings popup opens for a free picture.
            OpenSettingsPopup(_popupGameSettings.inapp,true);
          } 
          else if (ltype == "inapp") {
            
            TALNOZOEvent.talnozoEventSet_store_puzzle_purchase_from(btn.valueof<string>("event_from", null), btn.valueof<string>("event_category", null));
            
            if (_savePopover(btn)) {
              return;
            }

            // Paid pictures go through OnNotSafe, with isStartNew false.
            OnNotSafe(btn, false);
          } 
          else if (ltype == "ipicture") {
            // The non-edit path reads this picture's fields, so the button must carry an
            // "ipicture" value.
            EBRIPictures.Picture ipicture = btn.valueof<EBRIPictures.Picture>("ipicture",null);
            
            TALNOZOEvent.talnozoEventSet_store_puzzle_purchase_from(btn.valueof<string>("event_from", null), btn.valueof<string>("event_category", null));
            
            // In edit mode, the tap toggles the item's selection instead of opening it.
            if (_editMode) {
              _clickEditItem(btn.values,btn.GetComponent<IconPicture>());
            }
            else {
              if (_savePopover(btn)) {
                return;
              }
              
              // Unlike the "spicture" branch, this mystery check does not look at pState.
              if (ipicture.isMystery && ipicture.isCompleted && !btn.valueofs<bool>("skip_mystery", false)) {
                _mysteryPopover(ipicture, btn);
                return;
              }
              
              var saveFrom = btn.valueof<TALNOZOInProgress.Item>("event_from_save", null);
              if (saveFrom != null) {
                TALNOZOEvent.create("popup_inprogress_startNew").param<int>("percent", (((int)(saveFrom.completed*100))/5*5)).log();
              }
              else {
                string eventName = btn.valueof<string>("event_name",null);
                if (eventName != null) {
                  TALNOZOEvent.create(eventName).log();
                }
                else {
                  TALNOZOEvent
                  .create("store_puzzlePreview_tap")
                  .param<int>("id", ipicture.spicture_id)
                  .param<string>("from", btn.valueof<string>("event_from",null))
                  .param<string>("category", btn.valueof<string>("event_category",null))
                  .param<string>("paid", "false")
                  .param<string>("type", ipicture.isMystery ? "mystery" : "normal")
                  .log();
                }
              }
              
              
              _popupGameSettings.setTempTexture(_tempSpriteOf(btn));
              // The local picture object is handed to both popups through loadIPicture, rather
              // than through a download and waitSPicture.
              _popupGameSettings.loadIPicture(ipicture);
              _popupGameSettings.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
              _popupGameSettings.inapp = null;

              _subPopup.setTempTexture(_tempSpriteOf(btn));
              _subPopup.loadIPicture(ipicture);
              _subPopup.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
              _subPopup.inapp = null;
              
              OpenSettingsPopup(_popupGameSettings.inapp,true);
            }
          } 
          else if (ltype == "save") {
            if (_editMode) {
              _clickEditItem(btn.values,btn.GetComponent<IconPicture>());
            }
            else {
              // Outside edit mode, the button must carry a "save" item, because its fields are
              // read below.
              TALNOZOInProgress.Item save = btn.valueof<TALNOZOInProgress.Item>("save",null);
              
              if(btn.valueofs<bool>("event_is_popover", false)) {
                // The continue event is logged only for buttons marked as coming from a popover.
                // The percent uses the same floor-to-5 rounding as above.
                TALNOZOEvent.create("popup_inprogress_continue").param<int>("percent", (((int)(save.completed*100))/5*5)).log();
              }
              
              // The save's rotation, size, ids, type and textures are copied into GameUtils before
              // the game scene load is started.
              GameUtils.activeRotation = save.rotation;
              GameUtils.activeGameSize = save.size;
              GameUtils.activeSaveId = save.save_id;
              GameUtils.activePictureId = save.picture_id;
              GameUtils.activePictureType = save.picture_type;
              GameUtils.gameSelfLoadTexture = save.game;
              // The icon texture is kept only for mystery saves; other saves clear it to null.
              GameUtils.iconSelfLoadTexture = save.isMystery ? save.icon : null;
              GameUtils.activeNextPictures = btn.valueof<NextPictures>("nextPictures", null);
              
              GSSceneLoader.sceneLoad(GameUtils.sceneGame,"1_Load");
            }
          }
          
          else if (ltype == "filter") {
            
            // A missing "filter" value makes the active filter id 0. The filter list is rebuilt
            // before the screen is titled and presented.
            _activeFilterId = btn.valueofs<int>("filter",0);
            
            _buildFilter(false);
            
            _vcFilter.SetTitle(btn.valueof<string>("name",null), false);
            _vcDiscover.Present(_vcFilter);
            _screenNameForTimeEvent( _popupManager.commonHandler, _vcFilter );
          } 
          else if (ltype == "category") { 
            
            // On phones, the category content is pushed on top of the categories stack and marked
            // as category context.
            if (_isPhone) {
              _isActiveCollectionCategory = true;
              _vcCategories.TopPresentingViewController().Present(_vcCategoryContent);
            }
            
            // Only the tapped item shows its checkmark. _activeCategory changes only if the tapped
            // button is one of the scroll items; otherwise the load below uses the previous
            // category.
            int activeId = btn.valueofs<int>("category",0);
            
            foreach (var item in _scrollCategories.items) {
              if (item.gobj == null) {
                continue;
              }
              
              GSButton itemButton = item.gobj.GetComponent<GSButton>();
              if (itemButton != null) {
                CategoryItem ci = item.gobj.GetComponent<CategoryItem>();
                ci.cmSelected.gameObject.SetActive(itemButton == btn);
                ci.tName.color = itemButton != btn?Color.black:Color.black;
                
                if (itemButton == btn) {
                  _activeCategory = activeId;
                }
              }
            }
            
            _vcCategoryContent.SetTitle(btn.valueof<string>("name",null), false);
            // Anything stacked on the category content is dismissed before the new category loads.
            _vcCategoryContent.DismissAll();
            
            _loCategory.load(TALNOZOPlugin.talnozoContentLoadCategory(_activeCategory));
            _processLoadings();
          } 
          else if (ltype == "collection") {
            // The previous collection is cleared, and _activeCollectionId is assigned inside the
            // load call, so the load, the build and the event all use the new id.
            _activeCollection = null;
            _loCollection.load(TALNOZOPlugin.talnozoContentLoadCollection(_activeCollectionId = btn.valueofs<int>("collection_id",0)));
            
            _collectionHeader.reset();
            _vcCollection.SetTitle(string.Empty, false);
            
            _isActiveCollectionCategory = false;
            // The second argument to _buildCollection matches _isActiveCollectionCategory: false
            // here, and true in the "collection-category" branch.
            _buildCollection(false, false);
            
            _vcDiscover.TopPresentingViewController().Present(_vcCollection);
            
            _screenNameForTimeEvent( _popupManager.commonHandler, _vcCollection );
            
            TALNOZOEvent
            .create("store_collection_preview")
            .param<int>("id", _activeCollectionId)
            .param<string>("from", btn.valueof<string>("event_from",null))
            .param<string>("category", btn.valueof<string>("event_category",null))
            .log();

            // Separate string copies of the source and category are handed to the collection
            // purchase-from setter.
            string sfrom = string.Copy(btn.valueof<string>("event_from", null));
            string scat = string.Copy(btn.valueof<string>("event_category", null));

            TALNOZOEvent.talnozoEventSet_store_collection_purchase_from(sfrom, scat);
          }
          else if (ltype == "collection-game") {
            if (_editMode) {
              _clickEditItem(btn.values,btn.GetComponent<IconPicture>());
            }
            else {
              // A downloaded collection from My Puzzles comes as an object in the button values.
              // It is presented on the My Puzzles stack, and a download is requested if it is not
              // yet downloaded.
              _reloadData();
              _activeCollection = btn.valueof<TALNOZOCollections.Collection>("collection",null);
              
              _isActiveCollectionCategory = false;
              _buildCollection(false, false);
              
              _vcMyPuzzles.TopPresentingViewController().Present(_vcCollection);
              _screenNameForTimeEvent( _popupManager.commonHandler, _vcCollection );
              
              if (!_activeCollection.isDownloaded) {
                TALNOZOPlugin.talnozoCollectionDownload(_activeCollection.collection_id);
              }
            }
          }  
          else if (ltype == "collection-category") {
            // This mirrors the "collection" branch, but uses the category header and view
            // controller and is presented over the category content.
            _activeCollection = null;
            _loCollection.load(TALNOZOPlugin.talnozoContentLoadCollection(_activeCollectionId = btn.valueofs<int>("collection_id",0)));
            
            _collectionCategoryHeader.reset();
            _vcCategoryCollection.SetTitle(string.Empty, false);
            
            _isActiveCollectionCategory = true;
            _buildCollection(false, true);
            
            _vcCategoryContent.TopPresentingViewController().Present(_vcCategoryCollection);
            
            _screenNameForTimeEvent( _popupManager.commonHandler, _vcCategoryCollection );
            
            TALNOZOEvent
            .create("store_collection_preview")
            .param<int>("id", _activeCollectionId)
            .param<string>("from", btn.valueof<string>("event_from",null))
            .param<string>("category", btn.valueof<string>("event_category",null))
            .log();

            string sfrom = string.Copy(btn.valueof<string>("event_from", null));
            string scat = string.Copy(btn.valueof<string>("event_category", null));

            TALNOZOEvent.talnozoEventSet_store_collection_purchase_from(sfrom, scat);

          }
          
          else if (ltype == "mystery_preview") {
            
            TALNOZOEvent.create("popup_mystery_preview").log();
            
            var ipicture = btn.valueof<EBRIPictures.Picture>("ipicture", null);
            // The picture's game sprite is loaded into the preview. On phones, the status bar and
            // banner are hidden until the preview consumes a tap.
            TALNOZOCore.Processor.shared.loadSpriteFile(_popupPreivew.thSpritePicture, ipicture.game);
            
            if (_isPhone) {
              TALNOZOPlugin.IsStatusBar = false;

              AdsManagerOld.updateBannerVisible(false, true, false);
            }

            _popupManager.popupOpen(_popupPreivew);
          }
          
          else if (ltype == "confirm-delete") {
            // Every selected entry is a dictionary keyed by "ltype". Pictures, saves and
            // downloaded collections are each deleted their own way; any other type is skipped.
            TALNOZOEvent.create("mp_" + _eventMyPuzzlesTabName() + "_deleteConfirm").param<int>("count",_editSelected.Count).log();
            foreach (Dictionary<string, object> item in _editSelected) {
              string tmpltype = item["ltype"] as string;
              
              if (tmpltype == "ipicture") {
                EBRIPictures.Picture ipicture = item["ipicture"] as EBRIPictures.Picture;
                TALNOZOPlugin.talnozoPictureDelete(ipicture.internal_id);
                TALNOZOEvent
                .create("puzzle_deleted")
                .param<int>("id", ipicture.spicture_id)
                .param<string>("solved", ipicture.isCompleted ? "true" : "false")
                .param<string>("category", ipicture.event_category)
                .log();
              }
              else if (tmpltype == "save") {
                TALNOZOInProgress.Item save = item["save"] as TALNOZOInProgress.Item;
                TALNOZOPlugin.talnozoSaveDelete(save.save_id, false);
              }
              else if (tmpltype == "collection-game") {
                TALNOZOCollections.Collection collection = item["collection"] as TALNOZOCollections.Collection;
                TALNOZOPlugin.talnozoCollectionDelete(collection.collection_id);
                
                // A collection counts as solved unless some picture in _pictures with its id is
                // incomplete. A collection with no pictures therefore reports "true". This check
                // uses _pictures as it was before the reload below.
                bool is_solved = true;
                foreach (EBRIPictures.Picture ipicture in _pictures.pictures) {
                  if(ipicture.collection_id == collection.collection_id && !ipicture.isCompleted) {
                    is_solved = false;
                    break;
                  }
                }
                TALNOZOEvent
                .create("collection_deleted")
                .param<int>("id", collection.collection_id)
                .param<string>("solved", is_solved ? "true" : "false")
                .param<string>("category", collection.event_category)
                .log();
              }
            }
            
            // Both selection lists are emptied before the data is reloaded and the three lists
            // rebuilt.
            _editSelected.Clear();
            _previousEditSelected.Clear();
            
            _reloadData();
            
            // The argument is false for the sub-tab now selected and true for the other two.
            _buildMyPuzzles(_myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_MyPuzzles);
            _buildMyCollections(_myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_Collections);
            _buildInProgress(_myPuzzles_tabsCtrl.selectedButton != _tbtnMyPuzzles_InProgress);
            
            // The selectors are refreshed before edit mode is turned off.
            _updateEditSelectors();
            _turnEditMode(false);
          }
          
          else if (ltype == "rewarded") {
          }
          else if (ltype == "external") {
            // The URL comes from the button's "url" value.
            TALNOZOPlugin.talnozoOpenUrl(btn.valueof<string>("url", null));
          }
          
          else if (ltype == "dmonth") { 
            
            // Selecting a month marks only its own item, hides the Today button and loads that
            // month's daily content.
            int activeMonth = btn.valueofs<int>("dmonth",0);
            _activeDailyMonth = activeMonth;
            
            foreach (var item in _scrollDaily.items) {
              if (item.gobj == null) {
                continue;
              }
              
              GSButton itemButton = item.gobj.GetComponent<GSButton>();
              if (itemButton != null) {
                CategoryItem ci = item.gobj.GetComponent<CategoryItem>();
                ci.cmSelected.gameObject.SetActive(itemButton == btn);
                
                if (itemButton == btn) {
                  ci.tName.color = Color.black;
                }
                else {
                  ci.tName.color = Color.black;
                }
              }
            }
            
            _vcDailyContent.SetTitle(btn.valueof<string>("name",null), false);
            _tbtnDailyToday.gameObject.SetActive(false);
            
            _vcDailyContent.SetTitleLineVisible(true);
            _vcDailyContent.DismissAll();
            _loDaily.load(TALNOZOPlugin.talnozoContentLoadDaily(_activeDailyMonth));
            _processLoadings();
            
            // The screen time event is sent only when GameUtils.device(false, true) is true.
            if (GameUtils.device(false, true)) {
              _screenNameForTimeEvent( _popupManager.commonHandler, _vcDailyContent );
            }
          }
          else if (ltype == "daily-tomorrow") {
            TALNOZOEvent.create("daily_tapTomorrow").log();
          }
          
        }
      }
    }
  }
  
  /// <summary>
  /// With isStartNew true, the picture is always downloaded. Otherwise the subscription group
  /// decides whether to download or to hand the id to _subPopup. After a reload, the picture is
  /// looked up in the library. If it is absent, the purchase or subscription path runs; if it is
  /// present, the mystery popover or the settings popup opens.
  /// </summary>
  private void OnNotSafe(GSButton btn, bool isStartNew){
    {
      var spicute_id = btn.valueofs<int>("spicture_id",0);
      EBRIPictures.Picture ipicture = null;
      
      // An id of 0 or less skips the download and the lookup, so ipicture stays null and the no-id
      // purchase switch below runs.
      if (spicute_id > 0)
      {
        if(!isStartNew)
        {          
          // The off and out groups start no download here. Unlim always downloads. The one-screen
          // and two-screen groups download only when a subscription is bought or this IAP is
          // already purchased; otherwise they pass the content and id to _subPopup.
          switch (PuzzlesAbSubscriptionManager.SubsGroup)
          {
            case AbSubscribtionKey.ab_subs_off:
              break;
            case AbSubscribtionKey.ab_subs_out:
                break;
            case AbSubscribtionKey.ab_subs_unlim:
                TALNOZOPlugin.talnozoSPictureDownload(spicute_id, btn.valueof<string>("jContent",null));
                break;
            case AbSubscribtionKey.ab_subs_1screen:
            case AbSubscribtionKey.ab_subs_2screens:
                if (PuzzlesAbSubscriptionManager.IsSubsBought || _store.IsIapPurchased(btn.valueof<string>("inapp",null)))
                {
                 TALNOZOPlugin.talnozoSPictureDownload(spicute_id, btn.valueof<string>("jContent", null));
                }
                else
                {
                    _subPopup.SetIdAndContent(btn.valueof<string>("jContent", null), spicute_id);
                }
                break;
          }
        }
        else{
          TALNOZOPlugin.talnozoSPictureDownload(spicute_id, btn.valueof<string>("jContent",null));
        }
        // Both popups wait on the id whether or not a download was started above.
        _popupGameSettings.setTempTexture(_tempSpriteOf(btn));
        _popupGameSettings.waitSPicture(spicute_id,true, btn.valueofs<int>("dday", 0) != 0);
        _subPopup.setTempTexture(_tempSpriteOf(btn));
        _subPopup.waitSPicture(spicute_id,true, btn.valueofs<int>("dday", 0) != 0);
        _reloadData();
        for (int i=0; i<_pictures.pictures.Count; i++) {
          EBRIPictures.Picture pict = _pictures.pictures[i];
          if (pict.spicture_id == spicute_id) {
            ipicture = pict;
            break;
          }
        }
      }
      // For example, an id of 0 leaves ipicture null and fails the id > 0 test, so the group
      // switch below runs.
      if (ipicture == null) {
        if (spicute_id > 0)
        {
          TALNOZOEvent
            .create("store_puzzlePreview_tap")
            .param<int>("id", spicute_id)
            .param<string>("from", btn.valueof<string>("event_from", null))
            .param<string>("category", btn.valueof<string>("event_category", null))
            .param<string>("type", btn.valueof<string>("event_picture_type", null))
            .param<string>("paid", "true")
            .log();

          _popupGameSettings.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
          _popupGameSettings.inapp = btn.valueof<string>("inapp", null);

          _subPopup.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
          _subPopup.inapp = btn.valueof<string>("inapp", null);

          // The subscription screen replaces the settings popup only for a collectionStore source,
          // in a subscription group, with no subscription bought, and not on a start-new flow.
          if (!isStartNew && PuzzlesAbSubscriptionManager.IsSubsGroup
            && btn.valueof<string>("event_from", null) == "collectionStore" && !PuzzlesAbSubscriptionManager.IsSubsBought)
          {
            SubsScreenController.Instance.ShowInnerSubsScreen();
          }
          else
          {
            OpenSettingsPopup(_popupGameSettings.inapp, true);
          }
        }
        else
        {
          // Without a picture id, the off and out groups buy the button's IAP, which is stored in
          // _iapId. The screen groups show the subscription screen, and unlim does nothing.
          switch (PuzzlesAbSubscriptionManager.SubsGroup)
          {
            case AbSubscribtionKey.ab_subs_off:
              _iapId = btn.valueof<string>("inapp",null);
              _store.BuyProduct(_iapId);
              break;
            case AbSubscribtionKey.ab_subs_out:
              _iapId = btn.valueof<string>("inapp",null);
              _store.BuyProduct(_iapId);
              break;
            case AbSubscribtionKey.ab_subs_1screen:
              SubsScreenController.Instance.ShowInnerSubsScreen();
              break;
            case AbSubscribtionKey.ab_subs_2screens:
              SubsScreenController.Instance.ShowInnerSubsScreen();
              break;
            case AbSubscribtionKey.ab_subs_unlim:
              break;
          }
        }
      }
      else {
        if (ipicture.isMystery && ipicture.isCompleted && ipicture.pState == enPictureState.active && !btn.valueofs<bool>("skip_mystery", false)) {
          _mysteryPopover(ipicture, btn);
          return;
        }
        
        var saveFrom = btn.valueof<TALNOZOInProgress.Item>("event_from_save", null);
        
        if (saveFrom != null) {
          TALNOZOEvent.create("popup_inprogress_startNew").param<int>("percent", (((int)(saveFrom.completed*100))/5*5)).log();
        }
        else {
          string onameEvent = btn.valueof<string>("event_name",null);
          if (onameEvent != null) {
            TALNOZOEvent.create(onameEvent).log();
          }
        }
        
        // For a picture already in the library, the download is requested with null content.
        TALNOZOPlugin.talnozoSPictureDownload(spicute_id, null);
        
        _popupGameSettings.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
        _popupGameSettings.inapp = btn.valueof<string>("inapp", null);

        _subPopup.nextPictures = btn.valueof<NextPictures>("nextPictures", null);
        _subPopup.inapp = btn.valueof<string>("inapp", null);

        OpenSettingsPopup(_popupGameSettings.inapp,true);
      }
    }
  }

  /// <summary>
  /// Opens _subPopup through the popup manager.
  /// </summary>
  public void DoStudd(){
    _popupManager.popupOpen(_subPopup);
  }

  /// <summary>
  /// Does the same as the "mystery_preview" branch for the stored mysteryipicture, but leaves the
  /// status bar and banner unchanged.
  /// </summary>
  public void PreviewShow()
  {
    TALNOZOEvent.create("popup_mystery_preview").log();

    var ipicture = mysteryipicture;
    TALNOZOCore.Processor.shared.loadSpriteFile(_popupPreivew.thSpritePicture, ipicture.game);

    _popupManager.popupOpen(_popupPreivew);
  }
}
}
