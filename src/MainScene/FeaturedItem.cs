/*
 * Fills one featured entry's label and date from JSON. initializeLabel colours the background,
 * title and icons from the label's colour fields. It then shows the daily icon, the mystery icon
 * or the category block, depending on a one-letter type. initializeDDay shows or hides the date
 * text. The two calls are independent and may be made in either order.
 */
using UnityEngine;

namespace MainScene
{
    public class FeaturedItem : MonoBehaviour
    {
        [SerializeField]
        public IconPicture      iconPicture;

        [SerializeField]
        private tk2dSlicedSprite _sBackground;

        [SerializeField]
        private GSUIText _tTitle;

        [SerializeField]
        private tk2dBaseSprite   _sIconDaily;

        [SerializeField]
        private tk2dBaseSprite   _sIconMystery;

        [SerializeField]
        private GameObject _gobjCategory;

        [SerializeField]
        private GSUIText _categoryTitle;

        [SerializeField]
        private GSUIText _tDDay;

        [SerializeField]
        private GSLayoutV2[] _lCollectionIcon;

        public void initializeLabel(EBRJson jLabel)
        {
            // A missing label hides both the background and the category block and leaves the
            // title and icons as they were.
            if(jLabel.empty || jLabel.isNull)
            {
                _sBackground.gameObject.SetActive(false);
                _gobjCategory.SetActive(false);
            }
            else
            {
                _sBackground.color = GameUtils.color(jLabel["bgcolor"].asInt);
                Color fgcolor = GameUtils.color(jLabel["color"].asInt);

                _tTitle.color = fgcolor;

                string title = jLabel["text"].asString;
                // A non-string type becomes empty and matches no branch below, so both icons and
                // the category are hidden and the background keeps its previous active state.
                string type = jLabel["type"].isString ? jLabel["type"].asString : string.Empty;

                // For Portuguese mystery labels whose text contains "Mist", the title from the
                // JSON is replaced with a fixed localized string.
                if (GameUtils.app_localization == "pt-PT" && type == "m" && title.Contains("Mist"))
                {
                    title = "Puzzle-Mistério";
                }

                if (GameUtils.app_localization == "pt-BR" && type == "m" && title.Contains("Mist"))
                {
                    title = "Quebra-cabeças Misteriosos";
                }

                _tTitle.text = title;

                _sIconDaily.color = fgcolor;
                _sIconMystery.color = fgcolor;

                _sIconDaily.gameObject.SetActive(type == "d");
                _sIconMystery.gameObject.SetActive(type == "m");
                _gobjCategory.SetActive(type == "c" || type == "t");

                if (type == "d")
                {
                    _sBackground.gameObject.SetActive(true);
                    _gobjCategory.SetActive(false);
                }
                else if (type == "m")
                {
                    _sBackground.gameObject.SetActive(true);
                    _gobjCategory.SetActive(false);
                }
                else if (type == "c" || type == "t")
                {
                    // Type "c" shows the collection icon layouts and lets them change their rect;
                    // type "t" uses the same category block with those layouts hidden.
                    foreach (var layout in _lCollectionIcon)
                    {
                        layout.gameObject.SetActive(type == "c");
                        layout.changeRect = (type == "c");
                    }

                    _sBackground.gameObject.SetActive(false);
                    _gobjCategory.SetActive(true);

                    _categoryTitle.text = jLabel["text"].asString;

                    _categoryTitle.color = fgcolor;
                }
            }
        }

        public void initializeDDay(EBRJson jDDay)
        {
            // Only a JSON null hides the date; any other value is read as an int and formatted by
            // the plugin.
            if(jDDay.isNull)
            {
                _tDDay.gameObject.SetActive(false);
            }
            else
            {
                _tDDay.gameObject.SetActive(true);
                _tDDay.text = TALNOZOPlugin.talnozoLocalizedDate(jDDay.asInt, false);
            }
        }
    }
}
