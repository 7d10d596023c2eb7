using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;
using EnhancedUI.EnhancedScroller;
using UPAPurchaser;
#if UNITY_ANDROID
using UnityEngine.Android;
#endif

namespace MainScene {
    public partial class Processor : MonoBehaviour, 
        GSSceneLoader.IHandler, GSButton.IHandler, GSScrollCtrl.IHandler, ViewController.IHandler, 
        AdsManagerOld.IHandler, GSPopupManager.IHandler {

        void _buildDailyContent(bool only_clear) {
            _scrollDailyContent.clear();
            _dailyContentHeader.gameObject.SetActive(false);
            _dailyContentHeader.layout.changeRect = false;

            if( !_rootDaily.activeSelf && !_rootDailyEmpty.activeSelf ) return;
            if( only_clear ) return;

            _loDaily.update();
            _loadingDailyContent.gameObject.SetActive(!_loDaily.loaded && _loDaily.loading);
            _failedDailyContent.setActive(_loDaily.loaded && _loDaily.content == IntPtr.Zero);

            _scrollDailyContent.gameObject.SetActive(!_failedDailyContent.gameObject.activeSelf);

            if( !_loDaily.loaded || _loDaily.content == IntPtr.Zero || !_loDaily.loading ) return;

            EBRJson j = new EBRJson(_loDaily.content);
            EBRJson active = j["active"];
            EBRJson days = j["days"];

            NextPictures nexts = _buildNextPictures(days, "daily", 1, "daily", 0, "daily");
            _dailyContentHeader.icon.initialize();

            if( active.isNull ) {
                _dailyContentHeader.gameObject.SetActive(false);
                _dailyContentHeader.layout.changeRect = false;
            }
            else {
                _dailyContentHeader.gameObject.SetActive(true);  
                _dailyContentHeader.layout.changeRect = true;

                if( _isPhone ) {
                    FindObjectOfType<AndroidDailyHandler>().inited = true;
                }

                bool done;
                var save = _buildLabel(_dailyContentHeader.icon, active, out done);
                _dailyContentHeader.icon.updateLabel(false);
                nexts.event_from = "dailyToday";
                _dailyContentHeader.icon.button.values = _parseLink(active, null, save, nexts);
                _dailyContentHeader.icon.button.values["event1"] = TALNOZOEvent.create("daily_todaySection_icon");
                _dailyContentHeader.icon.thSprite.priority = 100.0f;

                TALNOZOCore.Processor.shared.loadSpriteUrl(_dailyContentHeader.icon.thSprite, active["icon"].asString, null);
                _dailyContentHeader.tDate.text = TALNOZOPlugin.talnozoLocalizedDate(active["dday"].asInt, false);

                if( done ) {
                    _dailyContentHeader.btnPlay.gameObject.SetActive(false);
                    _dailyContentHeader.gobjDone.SetActive(true);
                }
                else {
                    _dailyContentHeader.btnPlay.gameObject.SetActive(true);
                    _dailyContentHeader.gobjDone.SetActive(false);
                    _dailyContentHeader.tPlay.text = L.text(save == null ? "daily_currentDay_play" : "daily_currentDay_continue").ToUpper();
                    if( save != null ) {
                        _dailyContentHeader.btnPlay.values = new Dictionary<string, object>{
                            { "ltype", "save" }, { "save", save }
                        };
                        _dailyContentHeader.btnPlay.values["event1"] = TALNOZOEvent.create("daily_todaySection_continue");
                    }
                    else {
                        _dailyContentHeader.btnPlay.values = _parseLink(active, null, save, nexts);
                        _dailyContentHeader.btnPlay.values["event1"] = TALNOZOEvent.create("daily_todaySection_play");
                    }

                    _dailyContentHeader.btnPlay.values["link_sprite"] = _dailyContentHeader.icon.thSprite;
                }
            }

            _vcDailyContent.SetTitle(active.isNull ? TALNOZOPlugin.talnozoLocalizedDate(_activeDailyMonth % 100 * 100, true) : string.Empty, false);
            _tbtnDailyToday.gameObject.SetActive(_isPhone? false : active.isNull);

            _vcDailyContent.SetTitleLineVisible(active.isNull);

            GSLayoutV2 vcLayout = _vcDailyContent.GetComponent<GSLayoutV2>();
            vcLayout.layoutChilds(vcLayout.cwidth, vcLayout.cheight);
            vcLayout.dWidth.defaultValue = 0.0f;
            vcLayout.dHeight.defaultValue = 0.0f;

            nexts = nexts.copy();
            nexts.event_from = "dailyScreen";

            float wp = _scrollDailyContent.size.x;
            int col = GameUtils.device(4,2,6, 4,2);
            float space = GameUtils.device(32,32,32, 32,32) * GameUtils.PT;
            if (_isPhone) {
                space = 25.0f * GameUtils.PT;
            }
            else {
                col = GameUtils.device(4, 3, 6, 4, 2);
                space = 15.0f * GameUtils.PT;
            }
            if (!_dailyContentHeader.gameObject.activeSelf) {
                _scrollDailyContent.addItem(null, space);
            }
            float ws = (wp - space * 2.0f - space*(col-1)) / col;

            int cnt = 0;
            GSScrollCtrl.Item scrollElem = null;

            for( int i=0 ; i<days.count ; i++ ) {
                var item = days[i];
                if( cnt == 0 ) {
                    if( i == 0 ) {
                        _scrollDailyContent.addItem(null, space);
                    }
                    scrollElem = _scrollDailyContent.addInstantiateItem(ws);
                    _scrollDailyContent.addItem(null, space);
                }

                float x = (ws + space)*cnt - (col*ws + (col-1)*space) * 0.5f + ws * 0.5f;
                var p = _poolPictures.instantiatePool(scrollElem.gobj.transform, new Vector3(GSUtils.rightToLeft? -x : x, 0.0f, 0.0f)).GetComponent<IconPicture>();
                p.layout.layoutChilds(ws, ws);

                var save = _buildLabel(p, item);
                p.updateLabel(false);
                p.button.values = _parseLink(item, null, save, nexts);
                scrollElem.addPooledItem(p.GetComponent<GSInstantiatePoolItem>());

                p.thSprite.priority = 100.0f;
                p.tDaily.gameObject.SetActive(true);
                p.tDaily.text = string.Format("{0}", item["dday"].asInt % 100);
                TALNOZOCore.Processor.shared.loadSpriteUrl(p.thSprite, item["icon"].asString, null);

                if( ++cnt >= col) cnt = 0;
            }

            _dailyTomorrowText.gameObject.SetActive(false);

            bool scrollToTomorrow = false;
            float tomorrowPos = 0.0f;

            if( j["tomorrow"].isObject ) {
                while( _scrollDailyContent.activeSize+ws*0.2f-tomorrowPos >= _scrollDailyContent.size.y ) tomorrowPos += space+ws;
                if( tomorrowPos>0 ) tomorrowPos += _scrollDailyContent.size.y * 0.5f;

                if(!_wasDailyTomorrowScrolled ){
                    scrollToTomorrow = true;
                    _wasDailyTomorrowScrolled = true;
                }

                int dday = j["tomorrow"]["dday"].asInt;
                int tomorrowDay = dday % 100;
                int month = dday / 100 % 100;
                int year = dday / 10000 % 100;

                if( cnt == 0 ) {
                    if( _scrollDailyContent.firstItem == null ) {
                        _scrollDailyContent.addItem(null, space);
                    }
                    scrollElem = _scrollDailyContent.addInstantiateItem(ws);
                    _scrollDailyContent.addItem(null, space);
                }

                float x = (ws + space)*cnt - (col*ws + (col-1)*space) * 0.5f + ws * 0.5f;
                var p = _poolPictures.instantiatePool(scrollElem.gobj.transform, new Vector3(GSUtils.rightToLeft? -x : x, 0.0f, 0.0f)).GetComponent<IconPicture>();
                p.layout.layoutChilds(ws, ws);
                p.button.values = new Dictionary<string, object> { { "ltype", "daily-tomorrow" } };

                scrollElem.addPooledItem(p.GetComponent<GSInstantiatePoolItem>());

                p.thSprite.priority = 100.0f;
                p.tDaily.gameObject.SetActive(true);
                p.tDaily.text = string.Format("{0}", tomorrowDay);
                TALNOZOCore.Processor.shared.loadSpriteUrl(p.thSprite, j["tomorrow"]["icon"].asString, null);

                if( ++cnt >= col) cnt = 0;

                _dailyTomorrowText.gameObject.SetActive(true);
                _dailyTomorrowText.transform.SetParent(scrollElem.gobj.transform);
                _dailyTomorrowText.transform.localPosition = new Vector3(GSUtils.rightToLeft? -x : x, 0.0f, -0.5f);

                int dim = DateTime.DaysInMonth(year, month);

                // grey day icons
                for( int day = tomorrowDay + 1 ; day <= dim ; day ++ ) {
                    if( cnt == 0 ) {
                        if( _scrollDailyContent.firstItem == null ) {
                            _scrollDailyContent.addItem(null, space);
                        }
                        scrollElem = _scrollDailyContent.addInstantiateItem(ws);
                        _scrollDailyContent.addItem(null, space);
                    }

                    float x1 = (ws + space)*cnt - (col*ws + (col-1)*space) * 0.5f + ws * 0.5f;
                    var p1 = _poolDailyEmpty.instantiatePool(scrollElem.gobj.transform, new Vector3(GSUtils.rightToLeft? -x1 : x1, 0.0f, 0.0f)).GetComponent<DailyEmptyIcon>();
                    p1.layout.layoutChilds(ws, ws);
                    scrollElem.addPooledItem(p1.GetComponent<GSInstantiatePoolItem>());

                    p1.tDay.gameObject.SetActive(true);
                    p1.tDay.text = string.Format("{0}", day);

                    if( ++cnt >= col) cnt = 0;
                }
            }

            if( _isPhone ) {
                scrollToTomorrow = _dailyContentHeader.gameObject.activeSelf;
            }

            _scrollDailyContent.scrollToFloatFirstItem();
            _scrollDailyContent.scrollToLastOffset();
            if( scrollToTomorrow ) _scrollDailyContent.scrollToPosition(tomorrowPos,false);
        }

        void BuildCategories(bool only_clear) {
            _scrollCategories.clear();

            if( !_rootCategories.activeSelf && !_rootCategoriesEmpty.activeSelf ) 
                return;

            if (only_clear)
                return;

            _loMain.update();
            _loMain.update();

            _loadingCategories.gameObject.SetActive(!_loMain.loaded && _loMain.loading);
            _rootCategories.SetActive(_loMain.loaded && _loMain.content != IntPtr.Zero);
            _failedCategories.setActive(_loMain.loaded && _loMain.content == IntPtr.Zero);
            _scrollCategories.gameObject.SetActive(!_failedCategories.gameObject.activeSelf);
            _rootCategoriesEmpty.SetActive(!_rootCategories.activeSelf);

            if (!_loMain.loaded || _loMain.content == IntPtr.Zero)
                return;

            EBRJson j = new EBRJson(_loMain.content);
            EBRJson store = j["store"];
            EBRJson categories = store["categories"];

            float wp = _scrollCategories.size.x;
            float landscapeSpaceSize = _isPhone ? 0.65f : 0.32f;
            landscapeSpaceSize = _isPhone ? 0.85f : 0.32f;

            if (_vcTitleCategories != null) {
                _vcTitleCategories.setSpace(landscapeSpaceSize);
                _vcTitleCategories.layout.layoutChilds(wp, _vcTitleCategories.layout.dHeight.getActual());
                _scrollCategories.addItem(_vcTitleCategories.gameObject, _vcTitleCategories.layout.dHeight.getActual());
            }

            var yMoveTable = _isPhone ? 42 : 28;
            if (_isPhone)
            {
                yMoveTable = 42;
                _scrollCategories.addItem(null, yMoveTable*GameUtils.PT);
            }
            else {
                yMoveTable = 42;
            }

            if (_isPhone)
                _autoCategoryChooseCollections = false;

            if (_autoCategoryChooseCollections) {
                _autoCategoryChooseCollections = false;

                for (int i = 0; i < categories.count; i++) {
                    var item = categories[i];
                    if (item["type"].isString && item["type"].asString == "collections") {
                        _activeCategory = item["category_id"].asInt;
                        _vcCategoryContent.SetTitle(item["name"].asString, false);
                        _vcCategoryContent.DismissAll();
                        _loCategory.load(TALNOZOPlugin.talnozoContentLoadCategory(_activeCategory));
                        break;
                    }
                }
            }
            int cnt = 1;
            GSButton buttonClickFirst = null;
            GSButton buttonClickSecond = null;
            for (int i=0 ; i<categories.count ; i++) {                
                var item = categories[i];
                int id = item["category_id"].asInt;
                if (id == -1)
                    continue;

                var row = _scrollCategories.addInstantiateItem(_isPhone ?  1.68f : 1.24f);
                var cit = row.gobj.GetComponent<CategoryItem>();
                cit.layout.dWidth.defaultValue = wp;
                cit.layout.layoutChilds();

                var ts = cit.icon.GetComponent<TALNOZOCore.UPJThreadedSprite>();
                ts.priority = 101.0f;
                string imgurl = item["icon"].asString;
                if (_isPhone) {
                    imgurl = imgurl.Remove(imgurl.Length - 2, 2) + "64";
                }
                TALNOZOCore.Processor.shared.loadSpriteUrl(ts, imgurl, null);

                var button = row.gobj.GetComponent<GSButton>();
                var categoryName = item["name"].asString;

                if (GameUtils.app_localization == "pt-PT")
                {
                    if (item["type"].asString.Contains("mystery"))
                        categoryName = "Puzzle-Mistério";
                }

                if (GameUtils.app_localization == "pt-BR")
                {
                    if (item["type"].asString.Contains("mystery"))
                        categoryName = "Quebra-Cabeç...";
                    if (item["type"].asString == "all")
                        categoryName = "Todos os Queb...";
                }

                button.values = new Dictionary<string, object> { { "ltype", "category" }, { "category", id }, { "name", categoryName} };
                button.values["event1"] = TALNOZOEvent.create("categories_category")
                        .param("name", item["event_name"].asString)
                        .param("number_y", cnt++);

                cit.tName.text = categoryName;
                cit.cmSelected.gameObject.SetActive(id == _activeCategory);
                if (cit.lineDown != null)
                    cit.lineDown.gameObject.SetActive(true);

                if (buttonClickFirst == null)
                    buttonClickFirst = button;
                if (i == 1 && buttonClickFirst != null)
                    buttonClickSecond = button;
            }   

            _scrollCategories.scrollToLastOffset();
                        
            if( _activeCategory == 0 && !_isPhone && buttonClickFirst != null ) buttonClick(buttonClickFirst);

            if (_shouldShowCategoryContent) {
                buttonClick(buttonClickSecond);
                _shouldShowCategoryContent = false;
            }

        }
        void BuildCategoryContent(bool only_clear) {
            _scrollCategoryContent.clear();

            if (!_rootCategories.activeSelf && !_rootCategoriesEmpty.activeSelf) 
                return;

            if (only_clear)
                return;

            _loCategory.update();

            _loadingCategoryContent.gameObject.SetActive(!_loCategory.loaded && _loCategory.loading);
            _failedCategoryContent.setActive(_loCategory.loaded && _loCategory.content == IntPtr.Zero);
            _scrollCategoryContent.gameObject.SetActive(!_failedCategoryContent.gameObject.activeSelf);
            if (!_loCategory.loaded || _loCategory.content == IntPtr.Zero) {
                return;
            }

            AdsManagerOld.potentialNative("categoriesCategory");

            EBRJson j = new EBRJson(_loCategory.content);

            float wp = _scrollCategoryContent.size.x;
            EBRJson items = j["items"];

            NextPictures nexts = _buildNextPictures(items, "category", _activeCategory, "category", _activeCategory, string.Format("category_{0}", j["event_name"].asString ));

            MixedItems mis = new MixedItems();

            if (_isPhone) {
                float topSpace = 1.0f;
                _scrollCategoryContent.addItem(null, topSpace);
            }
            for( int i=0 ; i<items.count ; i++ ) {
                var item = items[i];
                var it = new MixedItems.Item();
                it.jItem = item;
                it.size = item["ltype"].asString == "collection" ? 2 : 1;

                if (item["inapp"].asString == "jigsaw_mountains_collection_1")
                    continue;

                mis.items.Add(it);
            }

            mis.sort_2();

            int col = GameUtils.device(2,1,3, 2,1);
            float space = GameUtils.device(32,32,32, 32,32) * GameUtils.PT;

            space = GameUtils.device(32, 32, 32, 32, 24) * GameUtils.PT;
            col = GameUtils.device(2, 1, 2, 1, 1);

            float ws = (wp - space * 2 - space * (col*2-1)) / (col*2);
            int cnt = 0;
            GSScrollCtrl.Item scrollElem = null;

            for( int i=0 ; i<mis.items.Count ; i++ ) {
                var item = mis.items[i].jItem;
                if( cnt == 0 ) {
                    if( i == 0 ) {
                        var spaceTop = _isPhone ? 8.0f * GameUtils.PT : space;
                        spaceTop = _isPhone ? 12.0f*GameUtils.PT : space;
                        _scrollCategoryContent.addItem(null, spaceTop);
                    }
                    scrollElem = _scrollCategoryContent.addInstantiateItem(ws);
                    _scrollCategoryContent.addItem(null, space);
                    scrollElem.jContent = EBRJson.create();
                    scrollElem.values = new GSValues();
                    scrollElem.values.setat<NextPictures>("nextPictures", nexts);
                }
                var ni = scrollElem.jContent.add();
                ni.copyFrom(item);
                ni["__itemSize1"].asFloat = ws;
                ni["__spaceSize"].asFloat = space;
                float itemSize = mis.items[i].size >= 2 ? ws*2.0f+space : ws;
                ni["__itemSize"].asFloat = itemSize;
                float x = (ws + space)*cnt - (wp - space * 2.0f) * 0.5f + itemSize * 0.5f;
                ni["__x"].asFloat = GSUtils.rightToLeft? -x : x;
                ni["__event_name"].asString = j["event_name"].asString;

                cnt+= mis.items[i].size;
                if( cnt >= col*2 ) cnt = 0;

                if( item["ltype"].asString == "collection" && _collections.byid(item["collection_id"].asInt) == null) {
                    var cItem = scrollElem.gobj.GetComponent<CollectionItem>();
                    if (cItem != null)
                    {
                        cItem.IsLocked = true;
                        cItem.iconPicture.storeId = item["inapp"].asString;
                        cItem.iconPicture.StoreProperty = _store;
                        cItem.price = GetPrice(item, true);
                    }
                }
            }

            string cNameCategory = j["name"].asString;

            if (GameUtils.app_localization == "pt-PT")
            {
                if (j["event_name"].asString.Contains("mystery"))
                    cNameCategory = "Puzzle-Mistério";
            }

            if (GameUtils.app_localization == "pt-BR")
            {
                if (j["event_name"].asString.Contains("mystery"))
                    cNameCategory = "Quebra-Cabeç...";
            }

            if (!_isPhone)
            {
                _vcCategoryContent.SetTitle(cNameCategory, false);
                _scrollCategoryContent.scrollToLastOffset();
            }
            else
            {
                _scrollCategoryContent.scrollToFloatFirstItem();
            }            

        }
        void _buildFilter(bool only_clear) {
            _scrollFilter.clear();

            if( only_clear ) return;

            _loMain.update();

            if( !_loMain.loaded || _loMain.content == IntPtr.Zero ) return;

            EBRJson j = new EBRJson(_loMain.content);
            EBRJson store = j["store"];
            EBRJson filters = store["filters"];

            _scrollFilter.addItem(null, _isPhone? 0.6f : 0.05f);
            for( int i=0 ; i<filters.count ; i++ ) {
                var item = filters[i];

                if( item["fid"].asInt == _activeFilterId ) {
                    if (item["type"].asString == "pictures")
                    {
                        EBRJson items = item["items"];
                        int col = GameUtils.device(5,4,6, 5,2);
                        float space = GameUtils.device(32, 32, 32, 32, 22) * GameUtils.PT;
                        if (!_isPhone)
                        {
                            space = 13.0f * GameUtils.PT;
                        }
                        float ws = (_scrollFilter.size.x - _spaceLeftRight * 2 - space * (col-1)) / col;

                        int cnt = 0;
                        GSScrollCtrl.Item scrollElem = null;
                        NextPictures nexts = _buildNextPictures(items, "discover", 1, "filter", _activeFilterId, "discoverSection"); 

                        for (int j2 = 0; j2 < items.count; j2++)
                        {
                            var item2 = items[j2];
                            if (cnt == 0)
                            {
                                if (j2 == 0) _scrollFilter.addItem(null, space);
                                scrollElem = _scrollFilter.addInstantiateItem(ws);
                                _scrollFilter.addItem(null, space);
                            }

                            float x = (ws + space) * cnt - (col * ws + (col - 1) * space) * 0.5f + ws * 0.5f;

                            var p = _poolPictures.instantiatePool(scrollElem.gobj.transform, new Vector3(GSUtils.rightToLeft ? -x : x, 0.0f, 0.0f)).GetComponent<IconPicture>();
                            scrollElem.addPooledItem(p.GetComponent<GSInstantiatePoolItem>());

                            p.layout.layoutChilds(ws, ws);
                            p.thSprite.priority = 110.0f;
                            TALNOZOCore.Processor.shared.loadSpriteUrl(p.thSprite, item2["icon"].asString, null);

                            var save = _buildLabel(p, item2);
                            p.updateLabel(false);
                            p.button.values = _parseLink(item2, null, save, nexts);

                            if (++cnt >= col) cnt = 0;
                        }
                        break;
                    } else if (item["type"].asString == "collections")
                    {
                        EBRJson items = item["items"];
                        int col = GameUtils.device(3, 2, 4, 3, 1);
                        float space = GameUtils.device(32, 32, 32, 32, 24) * GameUtils.PT;
                        float ws = (_scrollFilter.size.x - 24f*GameUtils.PT * 2f - space * (col-1)) / col;
                        float ws2 = ws/2f;
                        int cnt = 0;
                        GSScrollCtrl.Item scrollElem = null;
                        for (int j2 = 0; j2 < items.count; j2++)
                        {
                            var item2 = items[j2];
                            if (item2["inapp"].asString == "jigsaw_mountains_collection_1")
                                continue;

                            if (cnt == 0)
                            {
                                if (j2 == 0) {
                                    if (_isPhone)
                                    {
                                        _scrollFilter.addItem(null, space);
                                    }
                                    else
                                    {
                                        _scrollFilter.addItem(null, space);
                                    }
                                }
                                scrollElem = _scrollFilter.addInstantiateItem(ws2);
                                _scrollFilter.addItem(null, space);
                            }

                            float x = (ws+space) * cnt - (col*ws + (col - 1) * space) * 0.5f + ws * 0.5f;
                            var cm = _poolCollectionsItems.instantiatePool(scrollElem.gobj.transform, new Vector3(GSUtils.rightToLeft ? -x : x, 0.0f, 0.0f)).GetComponent<CollectionItem>();
                            scrollElem.addPooledItem(cm.GetComponent<GSInstantiatePoolItem>());

                            cm.tText.text = localizedField(item2["messages"]);

                            cm.iconPicture.layout.layoutChilds(ws, ws2);
                            cm.iconPicture.layout.layoutChilds(ws, ws2);
                            cm.iconPicture.thSprite.priority = 110.0f;
                            TALNOZOCore.Processor.shared.loadSpriteUrl(cm.iconPicture.thSprite, item2["icon"].asString, null);

                            cm.updateLabel();
                            cm.iconPicture.button.values = _parseLink(item2, null, null, new NextPictures(null, 0, null, 0, "discoverSection"));

                            if (_collections.byid(item2["collection_id"].asInt) == null && cm != null)
                            {
                                cm.IsLocked = true;
                                if (PuzzlesAbSubscriptionManager.SubsGroup == AbSubscribtionKey.ab_subs_off || PuzzlesAbSubscriptionManager.SubsGroup == AbSubscribtionKey.ab_subs_out)
                                {
                                    cm.iconPicture.storeId = item2["inapp"].asString;
                                    cm.iconPicture.StoreProperty = _store;
                                    cm.price = GetPrice(item2, true);
                                }
                            }

                            if (++cnt >= col) cnt = 0;
                        }

                        break;
                    }
                }
            }

            _scrollFilter.scrollToLastOffset();
        }

        void _buildCollection(bool only_clear, bool isCategory) {
            GSScrollCtrl scroller = isCategory ? _scrollCategoryCollection : _scrollCollection;
            scroller.clear();

            CollectionHeader ch = isCategory ? _collectionCategoryHeader : _collectionHeader;
            ch.thSprite.clear();

            ch.gameObject.SetActive(false);
            if (only_clear) return;

            ViewController vc = isCategory ? _vcCategoryCollection : _vcCollection;
            vc.SetTitleInTop(false, true);

            if (_activeCollection != null) {
                _loadingCollection.gameObject.SetActive(false);
                _failedCollection.setActive(false);

                _loadingCategoryCollection.gameObject.SetActive(false);
                _failedCategoryCollection.setActive(false);

                scroller.gameObject.SetActive(true);

                float wp = scroller.size.x;
                
                ch.gameObject.SetActive(true);
                ch.tTitle.color = new Color(0.627451f, 0.627451f, 0.627451f, 1f);
                vc.SetBackColor(new Color(0.627451f, 0.627451f, 0.627451f, 1f));
                vc.SetTitle(_activeCollection.name, false);
                vc.btnCTA.gameObject.SetActive(false);
                ch.tTitle.text = _activeCollection.name;
                ch.btnPrice.gameObject.SetActive(false);

                ch.setSpace(_spaceLeftRight);
                ch.layout.dWidth.defaultValue = wp;
                ch.layout.layoutChilds();

                ch.thSprite.sprite.fitAnchor = _activeCollection.featured_anchor;

                float chTopSpace = 5.5f;
                if (!_isPhone) {
                    chTopSpace = 4.2f + _statusBarHeight; 
                }
                scroller.addItem(ch.gameObject, chTopSpace);

                if (_activeCollection.isDownloaded) {
                   TALNOZOCore.Processor.shared.loadSpriteFile(ch.thSprite, _activeCollection.featured);
                }
                else ch.thSprite.clear();

                List<EBRIPictures.Picture> pics = new List<EBRIPictures.Picture>();

                for (int i = 0; i < _pictures.pictures.Count; i++)
                {
                    var pic = _pictures.pictures[i];

                    if (pic.collection_id != _activeCollection.collection_id) continue;

                    pics.Insert(0, pic);
                }

                NextPictures nexts = new NextPictures("collection-game", _activeCollection.collection_id, "collection", _activeCollection.collection_id, "myCollection");

                for (int i = 0; i<pics.Count; i++)
                {
                    var pic = pics[i];
                    if (pic.pState != enPictureState.active)
                        continue;

                    nexts.addIPicture(pic.internal_id, pic.icon, 0);
                }

                int col = GameUtils.device(4, 2, 6, 4, 2);
                if (isCategory) col = GameUtils.device(4, 2, 6, 4, 2);
                else col = GameUtils.device(6, 4, 8, 6, 2);

                float space = GameUtils.device(32, 32, 32, 32, 22) * GameUtils.PT;

                float ws = (wp - (isCategory ? space : _spaceLeftRight) * 2 - space*(col-1)) / col;

                int cnt = 0;
                bool first = false;
                GSScrollCtrl.Item scrollElem = null;

                for( int i=0 ; i<pics.Count ; i++ ) {
                    var item = pics[i];

                    if( cnt == 0 ) {
                        if (!first)
                        {
                            first = true;
                            scroller.addItem(null, space);
                        }
                        scrollElem = scroller.addInstantiateItem(ws);
                        scroller.addItem(null, space);
                    }

                    float x = (ws + space)*cnt - (col*ws + (col-1)*space) * 0.5f + ws * 0.5f;

                    if( item.pState == enPictureState.active ) {
                        var p = _poolPictures.instantiatePool(scrollElem.gobj.transform, new Vector3(GSUtils.rightToLeft? -x : x, 0.0f, 0.0f)).GetComponent<IconPicture>();
                        scrollElem.addPooledItem(p.GetComponent<GSInstantiatePoolItem>());

                        p.layout.layoutChilds(ws, ws);

                        var save = _buildCompletedLabelI(p, item.internal_id);

                        TALNOZOCore.Processor.shared.loadSpriteFile(p.thSprite, item.icon);
                        p.gobjMystery.SetActive(item.isMystery);
                        p.updateLabel(false);
                        p.button.values = new Dictionary<string, object>{
                            { "ltype", "ipicture" },
                            { "ipicture", item },
                            { "save", save },
                            { "completed", item },
                            { "nextPictures", nexts },
                            { "event_from", nexts.event_from },
                            { "event_picture_type", item.isMystery? "mystery" : "normal" }
                        };
                    }
                    else {
                        var go = _poolPicturesReload.instantiatePool(scrollElem.gobj.transform, new Vector3(GSUtils.rightToLeft? -x : x, 0.0f, 0.0f));
                        scrollElem.addPooledItem(go.GetComponent<GSInstantiatePoolItem>());

                        var p = go.GetComponent<ReloadPicture>();
                        p.layout.layoutChilds(ws, ws);
                        p.button.values = new Dictionary<string, object>{
                            { "ltype", "spicture" }, 
                            { "spicture_id", item.spicture_id }, 
                            { "nextPictures", nexts },
                            { "event_picture_type", item.isMystery ? "mystery" : "normal" }
                        };
                    }

                    if( ++cnt >= col ) cnt = 0;
                }

                scroller.scrollToLastOffset();
            }
            else {
                _loadingCollection.gameObject.SetActive(!_loCollection.loaded && _loCollection.loading);
                _failedCollection.setActive(_loCollection.loaded && _loCollection.content == IntPtr.Zero);

                _loadingCategoryCollection.gameObject.SetActive(!_loCollection.loaded && _loCollection.loading);
                _failedCategoryCollection.setActive(_loCollection.loaded && _loCollection.content == IntPtr.Zero);

                scroller.gameObject.SetActive(!_failedCollection.gameObject.activeSelf);

                if (!_loCollection.loaded || _loCollection.content == IntPtr.Zero) {
                    return;
                }

                EBRJson j = new EBRJson(_loCollection.content);
                _buildCollectionFrom(scroller, j, isCategory);
            }

            if (_isPhone)
            {
                scroller.scrollToFloatFirstItem();
            }
        }

        string localizedField(EBRJson j) {    
            if( j.isObject ) {
                var js = j[GameUtils.app_localization];
                if( !js.isString ) js = j["en"];
                return js.isString? js.asString : string.Empty;
            }

            return string.Empty;
        }
    }
}
