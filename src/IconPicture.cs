/*
 * Drives the overlays on one picture icon: a label that shows text, a price or a rewarded lock,
 * two selection markers, a mystery overlay and a darkened tint while pressed. Each frame Update
 * applies any pending press tint and then calls updateLabel. updateLabel turns the requested
 * labelType into active objects, changing them only when it differs from the cached _labelState.
 * The button reports presses through buttonUpdateState, which starts the delay that Update reads.
 * initialize clears every overlay on Awake and when a pooled item is reused, and StoreProperty
 * hooks the store so its products-loaded event calls updateLabel with productsLoaded true.
 */
using System;
using UnityEngine;
using TALNOZOCore;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(UPJThreadedSprite))]
public class IconPicture : MonoBehaviour, GSButton.IHandler, GSInstantiatePoolItem.IHandler {
    [SerializeField] public Transform trSelect0;
    [SerializeField] public Transform trSelect1;
    [SerializeField] private tk2dBaseSprite label;
    [SerializeField] public GSUIText tLabel;
    [SerializeField] private GameObject gobjAd;
    [SerializeField] private GameObject gobjLock;
    
    [SerializeField] public GSLayoutV2 layout;
    [SerializeField] public GSButton button;
    [SerializeField] public UPJThreadedSprite thSprite;
    
    /// <summary>
    /// Can be set in the inspector or copied from gobjMystery's active state by updateLabel. Once
    /// true, updateLabel never clears it; only initialize does.
    /// </summary>
    [SerializeField] public bool isMystery;
	[SerializeField] public GameObject gobjMystery;
    [SerializeField] public GSUIText tDaily;

	/// <summary>
	/// When false, a press leaves the colours unchanged, but releasing the button still sets them
	/// back to white.
	/// </summary>
	[NonSerialized] public bool isPressedColor = true;

    /// <summary>
    /// Each set unsubscribes from the old store before subscribing to the new one, so one load
    /// event gives one price refresh.
    /// </summary>
    public PuzzlesStore StoreProperty
    {
        get { return _store; }
        set
        {
            if (_store != null)
            {
                _store.ProductsLoaded -= StoreOnProductsLoaded;
            }
            _store = value;

            if (_store != null)
            {
                _store.ProductsLoaded += StoreOnProductsLoaded;
            }
        }
    }

    /// <summary>
    /// Passes true because updateLabel fetches a price only when productsLoaded is set, and the
    /// per-frame call in Update leaves it false.
    /// </summary>
    private void StoreOnProductsLoaded()
    {
        updateLabel(true);
    }

    private void OnDestroy()
    {
        // Setting the property to null removes this component's handler from the store's
        // ProductsLoaded event.
        StoreProperty = null;
    }

    /// <summary>
    /// Assigning this field directly, as the inspector does, does not subscribe to ProductsLoaded;
    /// only the StoreProperty setter does.
    /// </summary>
    [SerializeField] public PuzzlesStore _store;
    /// <summary>
    /// The label the caller asks for; _labelState holds what is actually shown. Both start as none
    /// after initialize.
    /// </summary>
    [NonSerialized] public enLabelType labelType;
    
    [SerializeField] public string storeId;
    /// <summary>
    /// Stays empty until SetInappInfo is called; the rewarded case hides the label once this item
    /// is purchased.
    /// </summary>
    private string _inapp = string.Empty;
    private enLabelType _labelState;
    
    /// <summary>
    /// Zero means no press is pending; otherwise it holds the Time.time at which the press began.
    /// </summary>
    private float _timeDelayPressed = 0.0f;
    [NonSerialized] public tk2dBaseSprite[] pressedSprites;

    /// <summary>
    /// Set once a non-empty price has been written to tLabel. initialize clears it, so a reused
    /// pool item fetches its price again.
    /// </summary>
    private bool _isPriceSet;
    
    private bool _isgobjMysteryNotNull;

	/// <summary>
	/// on reflects trSelect1 being active, off reflects trSelect0, and hide means neither is
	/// active.
	/// </summary>
	public enum enSelect {
		hide, on, off
	}
    
    /// <summary>
    /// Runs every frame; the label's objects change only when the label state changes, so repeated
    /// calls do little work.
    /// </summary>
    public void updateLabel(bool productsLoaded=false)
    {
        // In the unlimited-subscription group every label except plain text is hidden.
        if (PuzzlesAbSubscriptionManager.SubsGroup == AbSubscribtionKey.ab_subs_unlim)
        {
            if (labelType != enLabelType.text)
            {
                labelType = enLabelType.none;
            }
        }
        
        // Once a subscription is bought, price and rewarded labels are hidden.
        if (PuzzlesAbSubscriptionManager.IsSubsBought)
        {
            if (labelType == enLabelType.rewarded || labelType == enLabelType.price)
            {
                labelType = enLabelType.none;
            }
        }

        
        // When not marked mystery, the flag follows whether the mystery object is active.
        if (!isMystery && gobjMystery != null)
        {
            if (gobjMystery.activeSelf)
            {
                isMystery = true;
            }
            else
            {
                isMystery = false;   
            }
        }

        switch (labelType)
        {
            case enLabelType.none:
            {
                if (_labelState != enLabelType.none)
                {
                    _labelState = enLabelType.none;
                    label.gameObject.SetActive(false);
                }

				break;
            }

            case enLabelType.text:
            {
                // Labels show only after the picture texture has loaded, so a price never appears
                // over an empty icon.
                if (thSprite.isLoaded)
                {
                    if (_labelState != enLabelType.text)
                    {
                        _labelState = enLabelType.text;
                        label.gameObject.SetActive(true);
                        tLabel.gameObject.SetActive(true);
                        gobjAd.SetActive(false);
                        gobjLock.SetActive(false);
                        tLabel.color = new Color32(160, 160, 160, 255);
                        label.color = Color.white;
                    }
                }
                else
                {
                    if (_labelState != enLabelType.none)
                    {
                        _labelState = enLabelType.none;
                        label.gameObject.SetActive(false);
                    }
                }

				break;
            }

            // For example, with the texture loaded and a store event arriving: the first call
            // shows the green label and asks for the price. If GetPrice returns empty, _isPriceSet
            // stays false, and the next products-loaded event tries again.
            case enLabelType.price:
            {
                if (thSprite.isLoaded)
                {
                    if (_labelState != enLabelType.price)
                    {
                        _labelState = enLabelType.price;
                        label.gameObject.SetActive(true);
                        tLabel.gameObject.SetActive(true);
                        gobjAd.SetActive(false);
                        gobjLock.SetActive(false);
                        tLabel.color = Color.white;
                        label.color = new Color32(44, 199, 113, 255);
                    }
                    
                    
                    // !!! prices
                    if (!string.IsNullOrEmpty(storeId) && !_isPriceSet && productsLoaded)
                    {
                        var str = _store.GetPrice(storeId, false);
                        Debug.Log("GETTING PRICE 1");
                        if (!string.IsNullOrEmpty(str))
                        {
                            tLabel.text = str;
                            _isPriceSet = true;
                        }
                    }

                    // !!! returned price
                    if (_labelState != enLabelType.none && _store.IsIapPurchased(storeId))
                    {
                        _labelState = enLabelType.none;
                        label.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (_labelState != enLabelType.none)
                    {
                        _labelState = enLabelType.none;
                        label.gameObject.SetActive(false);
                    }
                }

				break;
            }

            // Unlike the price case, the price fetch and the storeId purchase check here run only
            // on the call where the state changes.
            case enLabelType.rewarded:
            {
                // Rewarded shows a lock instead of text and is hidden once the item set by
                // SetInappInfo is owned.
                if (thSprite.isLoaded && !_store.IsIapPurchased(_inapp))
                {
                    if (_labelState != enLabelType.rewarded)
                    {
                        _labelState = enLabelType.rewarded;
                        label.gameObject.SetActive(true);
                        tLabel.gameObject.SetActive(false);
                        gobjAd.SetActive(false);
                        gobjLock.SetActive(true);
                        tLabel.color = new Color32(160, 160, 160, 255);
                        label.color = new Color32(44, 199, 113, 255);
                        

                        // The price text is written to tLabel even though tLabel was just
                        // deactivated a few lines above.
                        if (!string.IsNullOrEmpty(storeId) && !_isPriceSet && productsLoaded)
                        {
                            string str = _store.GetPrice(storeId, false);
                            Debug.Log("GETTING PRICE 2");
                            if (!string.IsNullOrEmpty(str))
                            {
                                _isPriceSet = true;
                                tLabel.text = str;
                            }
                        }
                        
                        // Hiding sets _labelState to none while the outer condition still holds,
                        // so later calls go through this block again and end hidden each time.
                        if (_labelState != enLabelType.none && _store.IsIapPurchased(storeId))
                        {
                            _labelState = enLabelType.none;
                            label.gameObject.SetActive(false);
                        }

                    }
                }
                else
                {
                    if (_labelState != enLabelType.none)
                    {
                        _labelState = enLabelType.none;
                        label.gameObject.SetActive(false);
                    }
                }

				break;
            }
        }
    }

    public enum enLabelType
    {
        none,
        text,
        price,
        rewarded
    }
    
    /// <summary>
    /// The mystery flag is cached, and the icon registers as a button handler before initialize
    /// resets the overlays.
    /// </summary>
    private void Awake() {
	    _isgobjMysteryNotNull = gobjMystery != null;
        
        if (button != null) {
            button.handlers.Add(this);
        }
        
        initialize();
    }

    void Update()
    {
        // The darkened press colour waits 0.05 seconds so a quick tap or scroll does not flash.
        if (_timeDelayPressed != 0.0f) {
            if (Time.time - _timeDelayPressed >= 0.05f) {
                _timeDelayPressed = 0.0f;
		        if (isPressedColor) {
			        Color color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
			        thSprite.sprite.color = color;
			        if (pressedSprites != null) {
				        foreach (tk2dBaseSprite sprite in pressedSprites) {
					        sprite.color = color;
				        }
			        }
		        }
            }
        }
        
        updateLabel();
    }

    public virtual void buttonBegan(GSTouchPerformer.IHandler button) {}
    
    /// <summary>
    /// Ignores any button that is not this icon's own. On release it restores white and cancels a
    /// pending tint, even if Update never applied the tint.
    /// </summary>
    public virtual void buttonUpdateState(GSTouchPerformer.IHandler button) {
        if (this.button != null && button == this.button.asHandler) {
            if (this.button.pressed) {
                // Keeps the first press time so the delay is not restarted while held.
                if (_timeDelayPressed == 0.0f) {
                    _timeDelayPressed = Time.time;
                }
            } else {
			    // The release restores white whether or not isPressedColor allowed the darkening.
			    thSprite.sprite.color = Color.white;
			    if (pressedSprites != null) {
				    foreach (tk2dBaseSprite sprite in pressedSprites) {
					    sprite.color = Color.white;
				    }
			    }
                _timeDelayPressed = 0.0f;
            }
        }
    }

    public virtual void buttonClick(GSTouchPerformer.IHandler button) {}
	
    public virtual void instantiatePoolItemChangedUsed(GSInstantiatePoolItem item) {
        // Runs only for pooled items, since Awake has already initialized.
        if (item.parentPool != null) { // invalid initialize on Awake (call two invokes)
            initialize();
        }
    }
    
    /// <summary>
    /// Resets every overlay to hidden and the label state to none so a reused pool item shows
    /// nothing from its last picture.
    /// </summary>
    public void initialize() {
        thSprite.sprite.updateMesh(false);
        
        if (label != null) {
            label.gameObject.SetActive(false);
            if (tLabel != null) {
                tLabel.gameObject.SetActive(false);
            }
            if (gobjAd != null) {
                gobjAd.SetActive(false);
            }

            if (gobjLock != null)
            {
                gobjLock.SetActive(false);
            }
        }
        // Setting both to none means updateLabel's none case makes no changes until a caller sets
        // a new labelType.
        this._labelState = enLabelType.none;
        this.labelType = enLabelType.none;
        _isPriceSet = false;
        
        if (trSelect0 != null) {
            trSelect0.gameObject.SetActive(false);
        }
        if (trSelect1 != null) {
            trSelect1.gameObject.SetActive(false);
        }
        
        if (gobjMystery != null) {
            // The object was just deactivated, so isMystery always ends up false here.
            gobjMystery.SetActive(false);

            if (gobjMystery.activeSelf)
            {
                isMystery = true;
            }
            else
            {
                isMystery = false;
            }
        }

		if (tDaily != null) {
			tDaily.gameObject.SetActive(false);
		}
    }

    public enSelect selector()
    {
        // The on selector takes priority when both markers are active.
        if (trSelect1.gameObject.activeSelf)
        {
            return enSelect.on;
        }
        else if (trSelect0.gameObject.activeSelf)
        {
            return enSelect.off;
        }
        return enSelect.hide;
    }

    /// <summary>
    /// Call this before setting labelType to rewarded. Otherwise the rewarded case checks the
    /// purchase of an empty item id.
    /// </summary>
    public void SetInappInfo(string inapp)
    {
        _inapp = inapp;
    }

    /// <summary>
    /// The mystery overlay shows only while no selector is shown.
    /// </summary>
    public void setSelector(enSelect sel) {
	    // For example, hide with isMystery true shows the mystery overlay again, while on or off
	    // hides it. When isMystery is false, gobjMystery is left alone.
	    switch (sel) {
        case enSelect.hide:
            trSelect0.gameObject.SetActive(false);
            trSelect1.gameObject.SetActive(false);
            if (isMystery)
            {
	            gobjMystery.SetActive(true);   
            }
            break;

        case enSelect.on:
		    trSelect0.gameObject.SetActive(false);
		    trSelect1.gameObject.SetActive(true);
            if (isMystery)
            {
                gobjMystery.SetActive(false);   
            }
            break;

        case enSelect.off:
            trSelect0.gameObject.SetActive(true);
            trSelect1.gameObject.SetActive(false);
            if (isMystery)
            {
                gobjMystery.SetActive(false);   
            }
            break;
        }
    }
}
