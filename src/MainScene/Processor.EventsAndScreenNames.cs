using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TALNOZOCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TALNOZOHelpers;


namespace MainScene
{
    public partial class Processor : MonoBehaviour, GSSceneLoader.IHandler, GSButton.IHandler, GSScrollCtrl.IHandler, ViewController.IHandler, AdsManagerOld.IHandler, GSPopupManager.IHandler
    {

        [Serializable]
        public struct ScrollParameters
        {
            public float T1;
            public float T2;
            public float T3;
            public float T4;
            public float T5;
        }
        public enum enDeleteType
        {
            none,
            puzzles,
            collections,
            inprogress
        };
        private class ScrollCtrlData
        {
            public float offset;
            public bool active;
            public GSScrollCtrl scrollCtrl;
        }


        public static enDeleteType _selectedDeleteType = enDeleteType.none;

            
        bool _buildCompletedLabel(IconPicture iconPicture, TALNOZOInProgress.Item save)
        {
            iconPicture.labelType = IconPicture.enLabelType.none;
            if(iconPicture.tLabel != null)
            {
                iconPicture.labelType = IconPicture.enLabelType.text;
                iconPicture.tLabel.text = string.Format("{0}%", Mathf.Clamp((int)(save.completed * 100), 1, 99));
            }
            return true;
        }
        
        TALNOZOCore.UPJThreadedSprite _tempSpriteOf(GSButton btn)
        {
            if(btn.valueofs<bool>("link_sprite_null",false))
                return null;
            TALNOZOCore.UPJThreadedSprite tempSprite = btn.valueof<TALNOZOCore.UPJThreadedSprite>("link_sprite", null);
            if(tempSprite != null)
                return tempSprite;
            return btn.GetComponent<TALNOZOCore.UPJThreadedSprite>();
        }

        public string _eventMyPuzzlesTabName()
        {
            if(_myPuzzles_tabsCtrl.selectedButton == _tbtnMyPuzzles_MyPuzzles)
                return "myPuzzles";
            if(_myPuzzles_tabsCtrl.selectedButton == _tbtnMyPuzzles_Collections)
                return "myCollections";
            if(_myPuzzles_tabsCtrl.selectedButton == _tbtnMyPuzzles_InProgress)
                return "inProgress";
            return string.Empty;
        }

        
        
        
        
        TALNOZOEvent _event4featured1(EBRJson j, int number)
        {
            string ltype = j["ltype"].isString ? j["ltype"].asString : string.Empty;
            if(ltype == "picture" || ltype == "inapp")
                return TALNOZOEvent.create("discover_featured").param<int>("number", number).param<string>("type", _event_content_type(j)).param<int>("id", j["picture_id"].asInt);
            else
            if(ltype == "collection")
                return TALNOZOEvent.create("discover_featured").param<int>("number", number).param<string>("type", "collection").param<int>("id", j["collection_id"].asInt);
            else
                return null;
        }
        TALNOZOEvent _event4featured2(EBRJson j, int number)
        {
            string ltype = j["ltype"].isString ? j["ltype"].asString : string.Empty;
            if(ltype == "picture" || ltype == "inapp")
            {
                if(j["mystery"].asInt != 0)  
                    return TALNOZOEvent.create("discover_featured_mystery").param<int>("number", number).param<int>("id", j["picture_id"].asInt);
                else
                if(j["dday"].asInt != 0)
                    return TALNOZOEvent.create("discover_featured_today").param<int>("number", number).param<int>("id", j["picture_id"].asInt);
                else
                    return TALNOZOEvent.create("discover_featured_single").param<int>("number", number).param<int>("id", j["picture_id"].asInt);
            }
            else
            if(ltype == "collection")
                return TALNOZOEvent.create("discover_featured_collection").param<int>("number", number).param<int>("id", j["collection_id"].asInt);
            else
                return null;
        }
        
        int _event_content_id(EBRJson jItem)
        {
            string ltype = jItem["ltype"].isString ? jItem["ltype"].asString : string.Empty;
            if(ltype == "picture")
                return jItem["picture_id"].asInt;
            else
            if(ltype == "inapp")
                return jItem["picture_id"].asInt;
            else
            if(ltype == "collection")
                return jItem["collection_id"].asInt;
            else
            if(ltype == "rewarded")
                return jItem["picture_id"].asInt;
            return 0;
        }        
        string _event_content_type(EBRJson jItem)
        {
            string ltype = jItem["ltype"].isString ? jItem["ltype"].asString : string.Empty;
            if(ltype == "collection")
                return "collection";
            else
            if(ltype == "picture" || ltype == "inapp")
            {
                if(jItem["mystery"].asInt != 0)  
                    return "mystery";
                else
                if(jItem["dday"].asInt != 0)  
                    return "daily";
                else
                    return "single";                
            }        
            return ltype;
        }        


        public string _screenNameForTimeEvent(GSPopupManager.IHandler popup, ViewController vc = null)
        {
            string screen_name = string.Empty;
            if(popup == _popupGameSettings) screen_name = "preview_popup";
            else
            if(popup == this)
            {
                if(_vcCollection.isPresented || _vcCategoryCollection.isPresented)
                    screen_name = "collection_screen";
                else
                if(_vcDiscover.isPresented && _vcDiscover.gameObject.activeInHierarchy)
                    screen_name = "tab_discover";
                else
                if((_vcDailyList.isPresented && _vcDailyList.gameObject.activeInHierarchy) || (_vcDailyContent.isPresented && _vcDailyContent.gameObject.activeInHierarchy))
                    screen_name = "tab_daily";
	            else
                if(_vcCategories.isPresented && _vcCategories.gameObject.activeInHierarchy)
                    screen_name = "tab_categories";
	            else
                if(_vcMyPuzzles.isPresented && _vcMyPuzzles.gameObject.activeInHierarchy)
                    screen_name = "tab_mypuzzles";
            }

            #if !UNITY_EDITOR && UNITY_ANDROID
            {
                AndroidJavaClass cls = new AndroidJavaClass("com.calrorex.puzzles.Helper");
                cls.CallStatic("SetAppScreen", screen_name);
                cls.Dispose();
            }
            #endif
            
            return screen_name;
        }
        
        void SetScreennameToModule(string screen_name)
        {
            if (string.IsNullOrEmpty(screen_name))
                return;
            TALNOZOPlugin.talnozoSetActiveScreenTimed(screen_name, true);
        }

        public string GetScreenNameForTimeEvent(){
            string screen_name;
            if(_collectionHeader.gameObject.activeInHierarchy)
                screen_name = "collection_screen";
            else
            if(_vcDailyList.gameObject.activeInHierarchy || _vcDailyContent.gameObject.activeInHierarchy)
                screen_name = "tab_daily";
            else
            if(_vcCategories.gameObject.activeInHierarchy)
                screen_name = "tab_categories";
            else
            if(_vcMyPuzzles.gameObject.activeInHierarchy)
                screen_name = "tab_mypuzzles";
            else
                screen_name = "tab_discover";

            #if !UNITY_EDITOR && UNITY_ANDROID
            {
                AndroidJavaClass cls = new AndroidJavaClass("com.calrorex.puzzles.Helper");
                cls.CallStatic("SetAppScreen", screen_name);
                cls.Dispose();
            }
            #endif        
            
            return screen_name;
        }

        public virtual void viewControllerDidDismiss()
        {
            _screenNameForTimeEvent(_popupManager.commonHandler, null);
        }

        public virtual void viewControllerDidPresent()
        {
            _screenNameForTimeEvent(_popupManager.commonHandler, null);
        }
        
        public bool AdsBannerPosition(ref AdsManagerOld.AnchoredPosition position, ref bool mrect, ref string eplacement, ref string eposition)
        {
            if (_popupManager.visibilityOf(this) != GSPopupManager.VisibilityState.Visible)
            {
                return false;
            }

            bool subscribed = AdsManagerOld.adsRemoved || !AdsManagerOld.shared.canShowPlacement();
            if (subscribed || IsUguiPopupShowed())
            {
                return false;
            }
            
            if (_adBanner == null)
            {
                return false;
            }
            
            mrect = false;
            position = AdsManagerOld.AnchoredPosition.bottom;
            eposition = "bottom";
            eplacement = "discover";
            return _isPhone;
        }
   }
}
