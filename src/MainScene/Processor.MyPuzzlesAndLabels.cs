using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using Telnevo;

#if UNITY_ANDROID && !UNITY_EDITOR

using System;
using Object = UnityEngine.Object;

#endif

namespace MainScene
{
    public partial class Processor : MonoBehaviour, GSSceneLoader.IHandler, GSButton.IHandler, GSScrollCtrl.IHandler,
        ViewController.IHandler, AdsManagerOld.IHandler, GSPopupManager.IHandler

    {
        private void _buildCollectionFrom ( GSScrollCtrl scrollCtrl, EBRJson jItem, bool isCategory )
        {
            float widthContainer = scrollCtrl.size.x;
            CollectionHeader header = isCategory ? _collectionCategoryHeader : _collectionHeader;
            ViewController vc = isCategory ? _vcCategoryCollection : _vcCollection;

            header.gameObject.SetActive ( true );

            header.tTitle.color = new Color ( 160 / 255f, 160 / 255f, 160 / 255f, 1 );
            vc.SetBackColor ( new Color ( 160 / 255f, 160 / 255f, 160 / 255f, 1 ) );
            vc.SetTitle ( localizedField ( jItem["names"] ), false );

            TALNOZOCollections.Collection co = _collections.byid ( _activeCollectionId );
            AbSubscribtionKey key = PuzzlesAbSubscriptionManager.SubsGroup;

            if ( co != null || PuzzlesAbSubscriptionManager.IsSubsBought || key == AbSubscribtionKey.ab_subs_unlim )
            {
                vc.btnCTA.gameObject.SetActive ( false );
                header.btnPrice.gameObject.SetActive ( false );
            }
            else
            {
                if ( PuzzlesAbSubscriptionManager.IsSubsGroup )
                {
                    if ( !PuzzlesAbSubscriptionManager.IsSubsBought )
                    {
                        vc.btnCTA.gameObject.SetActive ( true );
                        vc.btnCTA.text = L.text ( "subs_btn_get" ).ToUpper ();

                        header.btnPrice.gameObject.SetActive ( true );
                        header.btnPrice.text = L.text ( "subs_btn_get" ).ToUpper ();

                        string purchaseInApp = jItem["inapp"].asString;
                        header.btnPrice.button.values = new Dictionary<string, object> {
                            {"ltype", "inapp"},
                            {"spicture_id", 0},
                            {"inapp",  purchaseInApp },
                            {"event1", isCategory ? TALNOZOEvent.create ( "categories_collectionPreview_buy" ).param ( "place", "promo" ).param ( "id", _activeCollectionId ) : null}
                        };

                        vc.btnCTA.button.values = new Dictionary<string, object> ( header.btnPrice.button.values );
                        vc.btnCTA.button.values["event1"] = isCategory ? TALNOZOEvent.create ( "categories_collectionPreview_buy" ).param ( "place", "appbar" ).param ( "id", _activeCollectionId ) : null;


                    }
                    else
                    {
                        vc.btnCTA.gameObject.SetActive ( false );
                        header.btnPrice.gameObject.SetActive ( false );
                    }
                }
                else
                {
                    string inap = jItem["inapp"].asString;
                    string price = GetPrice ( jItem );

                    var values = new Dictionary<string, object> {
						{"ltype", "inapp"},
						{"spicture_id", 0},
						{"inapp", jItem["inapp"].asString},
						{"event1", isCategory ? TALNOZOEvent.create ( "categories_collectionPreview_buy" ).param ( "place", "promo" ).param ( "id", _activeCollectionId ) : null}
					};
					
					if ( !TALNOZOPlugin.IsIapPurchased(inap) ) {
					
						{
							header.btnPrice.gameObject.SetActive ( true );
							header.btnPrice.text = price;

							header.btnPrice.button.values = values;
						}
						
						vc.btnCTA.gameObject.SetActive ( true );
						vc.btnCTA.text = price;

						vc.btnCTA.button.values = new Dictionary<string, object> ( values );
						vc.btnCTA.button.values["event1"] = isCategory ? TALNOZOEvent.create ( "categories_collectionPreview_buy" ).param ( "place", "appbar" ).param ( "id", _activeCollectionId ) : null;							
						
							
					} else {					
						vc.btnCTA.gameObject.SetActive ( false );
                        vc.btnCTA.text = string.Empty;						
					}
                }
            }


            header.tTitle.text = localizedField ( jItem["names"] );
            header.setSpace ( isCategory ? 32 * GameUtils.PT : _spaceLeftRight );
            header.layout.dWidth.defaultValue = widthContainer;
            header.layout.layoutChilds ();
            header.thSprite.sprite.fitAnchor = jItem["featured_anchor"].isNull ? 0.5f : jItem["featured_anchor"].asInt * 0.01f;

            float headerAdd = 5.5f;
            if ( _isPhone == false )
            {
                headerAdd = 4.2f + _statusBarHeight;
            }

            scrollCtrl.addItem ( header.gameObject, sizeNew: headerAdd );

            TALNOZOCore.Processor.shared.loadSpriteUrl ( header.thSprite, jItem["featured"].asString, "image_loadingTime_promo" );

            int count = isCategory ? GameUtils.device ( 4, 2, 6, 4, 2 ) : GameUtils.device ( 6, 4, 8, 6, 2 );
            float elementSpace = GameUtils.device ( 32, 32, 32, 32, 32 ) * GameUtils.PT;

            if ( GameUtils.isIphone == false )
            {
                elementSpace = 18 * GameUtils.PT;
            }

            float elementWidth = ( widthContainer - ( isCategory ? elementSpace : _spaceLeftRight ) * 2 - elementSpace * ( count - 1 ) ) / count;

            int k = 0;
            GSScrollCtrl.Item itemToAdd = null;
            NextPictures nextPictures = _buildNextPictures ( jItem["pictures"], "collection", _activeCollectionId, "collection", _activeCollectionId,
                "collectionStore" );

            for ( int i = 0; i < jItem["pictures"].count; i++ )
            {
                EBRJson jPicture = jItem["pictures"][i];

                if ( k == 0 )
                {
                    if ( i == 0 )
                        scrollCtrl.addItem ( null, elementSpace );

                    itemToAdd = scrollCtrl.addInstantiateItem ( elementWidth );

                    scrollCtrl.addItem ( null, elementSpace );
                }
                float x = ( elementWidth + elementSpace ) * k - ( count * elementWidth + ( count - 1 ) * elementSpace ) * 0.5f + elementWidth * 0.5f;
                var ipictureObj = _poolPictures.instantiatePool ( itemToAdd.gobj.transform, new Vector3 ( GSUtils.rightToLeft ? -x : x, 0, 0 ) );
                IconPicture ipicture = ipictureObj.GetComponent<IconPicture> ();

                itemToAdd.addPooledItem ( ipicture.GetComponent<GSInstantiatePoolItem>() );

                ipicture.layout.layoutChilds ( elementWidth, elementWidth );
                ipicture.thSprite.priority = 110.0f;

                TALNOZOCore.Processor.shared.loadSpriteUrl ( ipicture.thSprite, jPicture["icon"].asString );

                TALNOZOInProgress.Item save = _buildLabel ( ipicture, jPicture );
                ipicture.updateLabel ( false );

                ipicture.button.values = new Dictionary<string, object> {
                    {"ltype", "inapp"},
                    {"spicture_id", jPicture["picture_id"].asInt},
                    {"inapp", jItem["inapp"].asString},
                    {"save", save},
                    {"nextPictures", nextPictures},
                    {"event_from", nextPictures.event_from},
                    {"event_category", jPicture["event_category"].asString},
                    {"event_picture_type", jItem["mystery"].asInt != 0 ? "mystery" : "normal"}
                };

                if ( ( ++k ) >= count )
                    k = 0;
            }

            scrollCtrl.scrollToLastOffset ();
        }

        private void _buildMyPuzzles ( bool only_clear )
        {
            SwitchTouches ( _vcMyPuzzles._titleTabsCtrl.transform, true );

            _scrollMyPuzzles.clear ();

            if ( only_clear )
            {
                _ctrlEmptyMyPuzzles.setActive ( false );
                _scrollMyPuzzles.gameObject.SetActive ( false );

                return;
            }

            NextPictures nextPictures = new NextPictures ( "mypuzzles", 1, "mypuzzles", 0, "myPuzzles" );

            for ( int i = 0; i < _pictures.pictures.Count; i++ )
            {
                EBRIPictures.Picture picture = _pictures.pictures[i];

                if ( picture.pState == enPictureState.active )
                {
                    nextPictures.addIPicture ( picture.internal_id, picture.icon );
                }
            }

            float width = _scrollMyPuzzles.size.x;
            int count = GameUtils.device ( 5, 4, 6, 5, 2 );
            float elementSpace = GameUtils.device ( 32, 32, 32, 32, 32 ) * GameUtils.PT;

            if ( _isPhone )
            {
                elementSpace = 24 * GameUtils.PT;
            }
            else
            {
                elementSpace = 18 * GameUtils.PT;
            }
            float elementWidth = ( width - _spaceLeftRight * 2 - elementSpace * ( count - 1 ) ) / count;

            int k = 0;
            GSScrollCtrl.Item itemToAdd = null;

            for ( int i = 0; i < _pictures.pictures.Count; i++ )
            {
                EBRIPictures.Picture picture = _pictures.pictures[i];
                if ( picture.collection_id != -11 )
                {
                    continue;
                }

                if ( picture.pState == enPictureState.active || picture.pType == enPictureType.picture_inapp )
                {
                    if ( k == 0 )
                    {
                        if ( _scrollMyPuzzles.firstItem == null )
                            _scrollMyPuzzles.addItem ( null, elementSpace );

                        itemToAdd = _scrollMyPuzzles.addInstantiateItem ( elementWidth );

                        _scrollMyPuzzles.addItem ( null, elementSpace );
                    }
                    float x = ( elementWidth + elementSpace ) * k - ( count * elementWidth + ( count - 1 ) * elementSpace ) * 0.5f + elementWidth * 0.5f;

                    if ( picture.pState == enPictureState.active )
                    {
                        var ipictureObj = _poolPictures.instantiatePool ( itemToAdd.gobj.transform,
                            new Vector3 ( GSUtils.rightToLeft ? -x : x, 0, 0 ) );
                        IconPicture ipicture = ipictureObj.GetComponent<IconPicture> ();

                        itemToAdd.addPooledItem ( ipicture.GetComponent<GSInstantiatePoolItem>() );

                        ipicture.layout.layoutChilds ( elementWidth, elementWidth );

                        TALNOZOInProgress.Item save = _buildCompletedLabelI ( ipicture, picture.internal_id );

                        TALNOZOCore.Processor.shared.loadSpriteFile ( ipicture.thSprite, picture.icon );
                        ipicture.updateLabel ( false );

                        ipicture.gobjMystery.SetActive ( picture.isMystery );
                        ipicture.isMystery = picture.isMystery;

                        ipicture.button.values = new Dictionary<string, object> {
                            {"ltype", "ipicture"},
                            {"ipicture", picture},
                            {"save", save},
                            {"nextPictures", nextPictures},
                            {"event_from", nextPictures.event_from},
                            {"event_picture_type", picture.isMystery ? "mystery" : "normal"}
                        };
                    }
                    else
                    {
                        var ipictureObj = _poolPicturesReload.instantiatePool ( itemToAdd.gobj.transform,
                            new Vector3 ( GSUtils.rightToLeft ? -x : x, 0, 0 ) );
                        itemToAdd.addPooledItem ( ipictureObj.GetComponent<GSInstantiatePoolItem>() );

                        ReloadPicture reloadPicture = ipictureObj.GetComponent<ReloadPicture> ();
                        reloadPicture.layout.dWidth.defaultValue = elementWidth;
                        reloadPicture.layout.dHeight.defaultValue = elementWidth;
                        reloadPicture.layout.layoutChilds ();

                        reloadPicture.button.values = new Dictionary<string, object> {
                            {"ltype", "spicture"},
                            {"spicture_id", picture.spicture_id},
                            {"nextPictures", nextPictures},
                            {"event_picture_type", picture.isMystery ? "mystery" : "normal"}
                        };
                    }

                    if ( ( ++k ) >= count )
                        k = 0;
                }
            }

            _ctrlEmptyMyPuzzles.setActive ( _scrollMyPuzzles.firstItem == null );
            _scrollMyPuzzles.gameObject.SetActive ( !_ctrlEmptyMyPuzzles.gameObject.activeSelf );

            _scrollMyPuzzles.scrollToLastOffset ();
        }

        private void _buildInProgress ( bool only_clear )
        {
            _scrollInProgress.clear ();

            if ( only_clear )
            {
                _ctrlEmptyInProgress.setActive ( false );
                _scrollInProgress.gameObject.SetActive ( false );

                return;
            }

            _ctrlEmptyInProgress.setActive ( _saves.items.Count <= 0 );
            _scrollInProgress.gameObject.SetActive ( !_ctrlEmptyInProgress.gameObject.activeSelf );

            float width = _scrollInProgress.size.x;
            int count = GameUtils.device ( 5, 4, 6, 5, 2 );
            float elementSpace = GameUtils.device ( 32, 32, 32, 32, 32 ) * GameUtils.PT;
            if ( _isPhone )
            {
                elementSpace = 24 * GameUtils.PT;
            }
            else
            {
                elementSpace = 18 * GameUtils.PT;
            }

            float elementWidth = ( width - _spaceLeftRight * 2 - elementSpace * ( count - 1 ) ) / count;

            int k = 0;
            GSScrollCtrl.Item itemToAdd = null;

            NextPictures nextPictures = new NextPictures ( "inprogress", 1, null, 0, "inprogress" );

            for ( int i = 0; i < _saves.items.Count; i++ )
            {
                TALNOZOInProgress.Item item = _saves.items[i];
                if ( k == 0 )
                {
                    if ( i == 0 )
                        _scrollInProgress.addItem ( null, elementSpace );

                    itemToAdd = _scrollInProgress.addInstantiateItem ( elementWidth );

                    _scrollInProgress.addItem ( null, elementSpace );
                }

                float x = ( elementWidth + elementSpace ) * k - ( count * elementWidth + ( count - 1 ) * elementSpace ) * 0.5f + elementWidth * 0.5f;
                var ipictureObj = _poolPictures.instantiatePool ( itemToAdd.gobj.transform, new Vector3 ( GSUtils.rightToLeft ? -x : x, 0, 0 ) );
                IconPicture ipicture = ipictureObj.GetComponent<IconPicture> ();

                itemToAdd.addPooledItem ( ipicture.GetComponent<GSInstantiatePoolItem>() );

                ipicture.layout.layoutChilds ( elementWidth, elementWidth );

                _buildCompletedLabel ( ipicture, item );

                TALNOZOCore.Processor.shared.loadSpriteFile ( ipicture.thSprite, item.icon );

                ipicture.gobjMystery.SetActive ( item.isMystery );
                ipicture.updateLabel ( false );

                ipicture.button.values = new Dictionary<string, object> {
                    {"ltype", "save"},
                    {"save", item},
                    {"nextPictures", nextPictures},
                };

                if ( ( ++k ) >= count )
                    k = 0;
            }

            _scrollInProgress.scrollToLastOffset ();
        }

        private void _buildMyCollections ( bool only_clear )
        {
            _scrollMyCollections.clear ();

            if ( only_clear )
            {
                _ctrlEmptyMyCollections.setActive ( false );
                _scrollMyCollections.gameObject.SetActive ( false );

                return;
            }

            _ctrlEmptyMyCollections.setActive ( _collections.collections.Count <= 0 );
            _scrollMyCollections.gameObject.SetActive ( !_ctrlEmptyMyCollections.gameObject.activeSelf );

            float width = _scrollMyCollections.size.x;
            width = _isPhone ? 10.8f : width;
            int count = GameUtils.device ( 3, 2, 4, 1, 0 );
            float elementSpace = 32 * GameUtils.PT;

            float elementWidth = 0;
            if ( _isPhone )
            {
                elementWidth = width - _spaceLeftRight * 2;
            }
            else
            {
                elementWidth = ( width - _spaceLeftRight * 2 - elementSpace * ( count - 1 ) ) / count;
            }

            float iconWidth = elementWidth / 2;

            int k = 0;
            GSScrollCtrl.Item itemToAdd = null;

            for ( int i = 0; i < _collections.collections.Count; i++ )
            {
                TALNOZOCollections.Collection collection = _collections.collections[i];

                if ( k == 0 )
                {
                    if ( i == 0 )
                        _scrollMyCollections.addItem ( null, elementSpace );

                    itemToAdd = _scrollMyCollections.addInstantiateItem ( iconWidth );

                    _scrollMyCollections.addItem ( null, elementSpace );
                }

                float x = ( elementWidth + elementSpace ) * k - ( count * elementWidth + ( count - 1 ) * elementSpace ) * 0.5f + elementWidth * 0.5f;

                if ( _isPhone )
                {
                    x = 0;
                }
                if ( collection.isDownloaded )
                {
                    var collectionObj = _poolCollectionsItems.instantiatePool ( itemToAdd.gobj.transform,
                        new Vector3 ( GSUtils.rightToLeft ? -x : x, 0, 0 ) );
                    CollectionItem collectionItem = collectionObj.GetComponent<CollectionItem> ();

                    itemToAdd.addPooledItem ( collectionItem.GetComponent<GSInstantiatePoolItem>() );

                    collectionItem.tText.text = collection.message;

                    collectionItem.iconPicture.layout.layoutChilds ( elementWidth, iconWidth );
                    collectionItem.iconPicture.layout.layoutChilds ( elementWidth, iconWidth );

                    TALNOZOCore.Processor.shared.loadSpriteFile (
                        collectionItem.iconPicture.thSprite,
                        collection.icon
                    );

                    collectionItem.updateLabel ();

                    collectionItem.iconPicture.button.values = new Dictionary<string, object> {
                        {"ltype", "collection-game"},
                        {"collection", collection}
                    };
                }
                else
                {
                    var ipictureObj = _poolPicturesReload.instantiatePool ( itemToAdd.gobj.transform,
                        new Vector3 ( GSUtils.rightToLeft ? -x : x, 0, 0 ) );
                    itemToAdd.addPooledItem ( ipictureObj.GetComponent<GSInstantiatePoolItem>() );

                    ReloadPicture reloadPicture = ipictureObj.GetComponent<ReloadPicture> ();
                    reloadPicture.layout.dWidth.defaultValue = elementWidth;
                    reloadPicture.layout.dHeight.defaultValue = iconWidth;
                    reloadPicture.layout.layoutChilds ();



                    reloadPicture.button.values = new Dictionary<string, object> {
                        {"ltype", "collection-game"},
                        {"collection", collection}
                    };
                }

                if ( ( ++k ) >= count )
                    k = 0;
            }

            _scrollMyCollections.scrollToLastOffset ();
        }

        private Dictionary<string, object> _parseLink ( EBRJson jItem, string exltype, TALNOZOInProgress.Item save, NextPictures nextPictures )
        {
            string ltype = jItem["ltype"].isString ? jItem["ltype"].asString : string.Empty;

            if ( ltype == "picture" )
            {
                return new Dictionary<string, object> {
                    {"ltype", "spicture"},
                    {"spicture_id", jItem["picture_id"].asInt},
                    {"jContent", jItem.buildString ()},
                    {"save", save},
                    {"nextPictures", nextPictures},
                    {"event_from", nextPictures.event_from},
                    {"event_category", jItem["event_category"].asString},
                    {"event_picture_type", jItem["mystery"].asInt != 0 ? "mystery" : "normal"},
                    {"dday", jItem["dday"].asInt}
                };
            }
            else if ( ltype == "inapp" )
            {
                return new Dictionary<string, object> {
                    {"ltype", "inapp"},
                    {"inapp", jItem["inapp"].asString},
                    {"spicture_id", jItem["picture_id"].asInt},
                    {"save", save},
                    {"nextPictures", nextPictures},
                    {"event_from", nextPictures.event_from},
                    {"event_category", jItem["event_category"].asString},
                    {"event_picture_type",  jItem["mystery"].asInt != 0 ? "mystery" : "normal"},
                    {"dday", jItem["dday"].asInt }
                };
            }
            else if ( ltype == "collection" )
            {
                return new Dictionary<string, object> {
                    {"ltype", exltype == null ? "collection" : exltype},
                    {"collection_id", jItem["collection_id"].asInt},
                    {"event_from", nextPictures.event_from},
                    {"event_category", jItem["event_category"].asString}
                };
            }
            else if ( ltype == "rewarded" )
            {
                return new Dictionary<string, object> {
                    {"ltype", "rewarded"},
                    {"spicture_id", jItem["picture_id"].asInt},
                    {"save", save}
                };
            }
            else if ( ltype == "external" )
            {
                return new Dictionary<string, object> {
                    {"ltype", "external"},
                    {"url", jItem["url"].asString}
                };
            }
            else
            {
                return new Dictionary<string, object> ();
            }
        }

        private NextPictures _buildNextPictures ( EBRJson jItems, string link_name, int link_value, string source_type, int source_id, string event_from )
        {
            if ( !jItems.isArray )
                return null;

            NextPictures nextPictures = new NextPictures ( link_name, link_value, source_type, source_id, event_from );

            for ( int i = 0; i < jItems.count; i++ )
            {
                EBRJson jItem = jItems[i];
                if ( !jItem.isObject || jItem["ltype"].asString != "picture" )
                    continue;

                nextPictures.addSpicture ( jItem["picture_id"].asInt, jItem["icon"].asString, jItem["dday"].asInt, event_from);
            }

            return nextPictures;
        }

        void SwitchTouches(Transform transformToSwitch, bool state)
        {
            for (int i = 0; i < transformToSwitch.childCount; i++)
            {
                Transform item = transformToSwitch.GetChild(i);
                GSTouchPerformer touchPerformer = item.GetComponent<GSTouchPerformer>();
                if (touchPerformer != null)
                {
                    touchPerformer.isActive = state;
                }

                SwitchTouches(item.transform, state);
            }
        }

        private void _turnEditMode ( bool edit )
        {
            if ( _editMode != edit )
            {
                _editMode = edit;

                _editSelected.Clear ();
                _previousEditSelected.Clear ();

                _gobjControlsRight.SetActive ( !_editMode );
                _gobjDeleteCtrls.SetActive ( _editMode );
                _androidBackgroundDelete.SetActive ( _editMode );

                _updateEditSelectors ();
                _btnDelete2.isEnabled = _editSelected.Count > 0;

                Transform viewTabs = _vcMyPuzzles._titleTabsCtrl.transform;

                if ( !_editMode )
                {
                    SwitchTouches ( viewTabs, true );
                }
                else
                {
                    SwitchTouches ( viewTabs, false );
                }

                string textLocalize = _selectedDeleteType == enDeleteType.collections
                    ? "myP_myC_delete_title_selectItem"
                    : ( _selectedDeleteType == enDeleteType.inprogress
                        ? "myP_inP_delete_title_selectItem"
                        : ( _selectedDeleteType == enDeleteType.puzzles ? "myP_myP_delete_title_selectItem" : string.Empty ) );

                string textLocalizeSelected = _selectedDeleteType == enDeleteType.collections
                    ? "myP_myC_delete_title_categoriesSelected"
                    : ( _selectedDeleteType == enDeleteType.inprogress
                        ? "myP_inP_delete_title_savedGamesSelected"
                        : ( _selectedDeleteType == enDeleteType.puzzles ? "myP_myP_delete_title_puzzlesSelected" : string.Empty ) );

                _vcMyPuzzles.SetTitle (
                    _editMode
                        ? ( _editSelected.Count > 0
                            ? L.text ( textLocalizeSelected, _editSelected.Count )
                            : L.text ( textLocalize ) )
                        : string.Empty, false );
            }
        }

        private void _clickEditItem ( Dictionary<string, object> values, IconPicture iconPicture )
        {
            if ( iconPicture == null )
            {
                return;
            }
            if ( _editSelected.Contains ( values ) )
            {
                _editSelected.Remove ( values );

                iconPicture.setSelector ( IconPicture.enSelect.off );
            }
            else
            {
                _editSelected.Add ( values );

                iconPicture.setSelector ( IconPicture.enSelect.on );
            }

            _btnDelete2.isEnabled = _editSelected.Count > 0;

            string textLocalize = _selectedDeleteType == enDeleteType.collections ? "myP_myC_delete_title_selectItem" : ( _selectedDeleteType == enDeleteType.inprogress ? "myP_inP_delete_title_selectItem" : ( _selectedDeleteType == enDeleteType.puzzles ? "myP_myP_delete_title_selectItem" : string.Empty ) );
            string textLocalizeSelected = _selectedDeleteType == enDeleteType.collections ? "myP_myC_delete_title_categoriesSelected" : ( _selectedDeleteType == enDeleteType.inprogress ? "myP_inP_delete_title_savedGamesSelected" : ( _selectedDeleteType == enDeleteType.puzzles ? "myP_myP_delete_title_puzzlesSelected" : string.Empty ) );

            _vcMyPuzzles.SetTitle ( _editMode ? ( _editSelected.Count > 0 ? L.text ( textLocalizeSelected, _editSelected.Count ) : L.text ( textLocalize ) ) : string.Empty );
        }

        private bool _containsPreviousSelected ( Dictionary<string, object> values )
        {
            string ltype = values["ltype"] as string;

            foreach ( var item in _previousEditSelected )
            {
                if ( item["ltype"] as string != ltype )
                {
                    continue;
                }

                if ( ltype == "ipicture" )
                {
                    EBRIPictures.Picture previous = item["ipicture"] as EBRIPictures.Picture;
                    EBRIPictures.Picture current = values["ipicture"] as EBRIPictures.Picture;

                    if ( current.internal_id == previous.internal_id )
                    {
                        _editSelected.Add ( values );

                        return true;
                    }
                }
                else if ( ltype == "save" )
                {
                    TALNOZOInProgress.Item previous = item["save"] as TALNOZOInProgress.Item;
                    TALNOZOInProgress.Item current = values["save"] as TALNOZOInProgress.Item;

                    if ( current.save_id == previous.save_id )
                    {
                        _editSelected.Add ( values );

                        return true;
                    }
                }
                else if ( ltype == "collection-game" )
                {
                    TALNOZOCollections.Collection previous = item["collection"] as TALNOZOCollections.Collection;
                    TALNOZOCollections.Collection current = values["collection"] as TALNOZOCollections.Collection;

                    if ( current.collection_id == previous.collection_id )
                    {
                        _editSelected.Add ( values );

                        return true;
                    }
                }
            }

            return false;
        }

        private void _updateEditSelectors ()
        {
            if ( _scrollMyPuzzles.gameObject.activeSelf )
            {
                for ( int j = 0; j < _scrollMyPuzzles.items.Count; j++ )
                {
                    GSScrollCtrl.Item item = _scrollMyPuzzles.items[j];

                    if ( item.pooledItems != null )
                    {
                        for ( int i = 0; i < item.pooledItems.Count; i++ )
                        {
                            IconPicture iconPicture = item.pooledItems[i].GetComponent<IconPicture> ();
                            if ( iconPicture != null )
                                iconPicture.setSelector ( _editMode ? ( _containsPreviousSelected ( iconPicture.GetComponent<GSButton>().values ) ? IconPicture.enSelect.on : IconPicture.enSelect.off ) : IconPicture.enSelect.hide );
                        }
                    }
                }
            }
            if ( _scrollMyCollections.gameObject.activeSelf )
            {
                for ( int j = 0; j < _scrollMyCollections.items.Count; j++ )
                {
                    GSScrollCtrl.Item item = _scrollMyCollections.items[j];

                    if ( item.pooledItems != null )
                    {
                        for ( int i = 0; i < item.pooledItems.Count; i++ )
                        {
                            IconPicture iconPicture = item.pooledItems[i].GetComponent<IconPicture> ();

                            if ( iconPicture != null )
                                iconPicture.setSelector ( _editMode ? ( _containsPreviousSelected ( iconPicture.GetComponent<GSButton>().values ) ? IconPicture.enSelect.on : IconPicture.enSelect.off ) : IconPicture.enSelect.hide );
                        }
                    }
                }
            }
            if ( _scrollInProgress.gameObject.activeSelf )
            {
                for ( int j = 0; j < _scrollInProgress.items.Count; j++ )
                {
                    GSScrollCtrl.Item item = _scrollInProgress.items[j];

                    if ( item.pooledItems != null )
                    {
                        for ( int i = 0; i < item.pooledItems.Count; i++ )
                        {
                            IconPicture iconPicture = item.pooledItems[i].GetComponent<IconPicture> ();

                            if ( iconPicture != null )
                                iconPicture.setSelector ( _editMode ? ( _containsPreviousSelected ( iconPicture.GetComponent<GSButton>().values ) ? IconPicture.enSelect.on : IconPicture.enSelect.off ) : IconPicture.enSelect.hide );
                        }
                    }
                }
            }

            _previousEditSelected.Clear ();
        }


        private TALNOZOInProgress.Item _buildLabel ( IconPicture iconPicture, EBRJson jItem )
        {
            return _buildLabel (iconPicture, jItem, out _);
        }

        private TALNOZOInProgress.Item _buildLabel ( IconPicture iconPicture, EBRJson jItem, out bool isCompleted )
        {
            if ( iconPicture.gobjMystery != null )
            {
                iconPicture.gobjMystery.SetActive ( jItem["mystery"].asInt != 0 );
            }


            iconPicture.labelType = IconPicture.enLabelType.none;

            TALNOZOInProgress.Item save = _buildCompletedLabelS ( iconPicture, jItem["picture_id"].asInt, out isCompleted );

            if ( save != null )
                return save;

            if ( jItem["price"].isString && jItem["price"].asString.Length > 0 && _store != null )
            {
                string inap = jItem["inapp"].asString;

                if ( _store.IsIapPurchased ( inap ) )
                {
                    iconPicture.labelType = IconPicture.enLabelType.none;
                }
                else if ( iconPicture.tLabel != null )
                {
                    iconPicture.storeId = jItem["inapp"].asString;
                    iconPicture.StoreProperty = _store;
                    iconPicture.tLabel.text = GetPrice ( jItem );
                    iconPicture.labelType = IconPicture.enLabelType.price;
                }
            }
            else
            {
                string ltype = jItem["ltype"].isString ? jItem["ltype"].asString : string.Empty;

                if ( ltype == "rewarded" )
                {
                    iconPicture.labelType = IconPicture.enLabelType.rewarded;
                }
            }

            return null;
        }

        private bool _buildCompletedLabelS100 ( IconPicture iconPicture, int spicture_id )
        {
            foreach ( EBRIPictures.Picture picture in _pictures.pictures )
            {
                if ( picture.spicture_id == spicture_id )
                {
                    if ( picture.isCompleted && iconPicture.tLabel != null )
                    {
                        iconPicture.labelType = IconPicture.enLabelType.text;
                        iconPicture.tLabel.text = "100%";

                        return true;
                    }

                    break;
                }
            }

            return false;
        }

        private TALNOZOInProgress.Item _buildCompletedLabelS ( IconPicture iconPicture, int spicture_id )
        {
            return _buildCompletedLabelS ( iconPicture, spicture_id, out _);
        }
        
        private TALNOZOInProgress.Item _buildCompletedLabelS ( IconPicture iconPicture, int spicture_id, out bool isCompleted )
        {
            isCompleted = false;
            
            foreach ( TALNOZOInProgress.Item save in _saves.items )
            {
                if ( save.picture != null && save.picture.spicture_id == spicture_id )
                {
                    if ( !_buildCompletedLabel ( iconPicture, save ) )
                    {
                        isCompleted = _buildCompletedLabelS100 ( iconPicture, spicture_id );
                    }

                    return save;
                }
            }

            iconPicture.labelType = IconPicture.enLabelType.none;
            isCompleted = _buildCompletedLabelS100 ( iconPicture, spicture_id );

            return null;
        }

        private void _buildCompletedLabelI100 ( IconPicture iconPicture, int picture_id )
        {
            foreach ( EBRIPictures.Picture picture in _pictures.pictures )
            {
                if ( picture.internal_id == picture_id )
                {
                    if ( picture.isCompleted && iconPicture.tLabel != null )
                    {
                        iconPicture.labelType = IconPicture.enLabelType.text;
                        iconPicture.tLabel.text = "100%";
                    }

                    break;
                }
            }
        }

        private TALNOZOInProgress.Item _buildCompletedLabelI ( IconPicture iconPicture, int picture_id )
        {
            foreach ( TALNOZOInProgress.Item save in _saves.items )
            {
                if ( save.picture_id == picture_id )
                {
                    if ( !_buildCompletedLabel ( iconPicture, save ) )
                    {
                        _buildCompletedLabelI100 ( iconPicture, picture_id );
                    }

                    return save;
                }
            }

            iconPicture.labelType = IconPicture.enLabelType.none;
            _buildCompletedLabelI100 ( iconPicture, picture_id );

            return null;
        }

    }
}
