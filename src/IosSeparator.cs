/*
 * Picks the phone or tablet layout at Awake. It first deactivates all eight main and settings
 * roots, then activates one Android-named main and settings pair based on ScreenUtils.DeviceType.
 * The touch manager's default button handler is pointed at that main root's MainScene.Processor.
 * The iPhone and iPad roots are only ever deactivated.
 */
using UnityEngine;

public class IosSeparator : MonoBehaviour
{
    [SerializeField] private GameObject _iphoneMain;
    [SerializeField] private GameObject _ipadMain;
    [SerializeField] private GameObject _iphoneSettings;
    [SerializeField] private GameObject _ipadSettings;


    [SerializeField] private GameObject _andoroidPhoneMain;
    [SerializeField] private GameObject _androidPadMain;
    [SerializeField] private GameObject _andoroidPhoneSettings;
    [SerializeField] private GameObject _andoroidPadSettings;

    private int _lives;
    public int Lives { get => _lives; set => _lives = value; }

    void Awake()
    {
        _ipadMain.SetActive(false);
        _iphoneMain.SetActive(false);
        _ipadSettings.SetActive(false);
        _iphoneSettings.SetActive(false);
        
        _androidPadMain.SetActive(false);
        _andoroidPhoneMain.SetActive(false);
        _andoroidPadSettings.SetActive(false);
        _andoroidPhoneSettings.SetActive(false);
        
        Debug.Log(ScreenUtils.DeviceType);

		// Every device type other than Tablet takes the phone branch.
		if (ScreenUtils.DeviceType != ScreenUtils.TypeOfMobileDevice.Tablet)
		{
			GetComponent<GSTouchManager>().defaultButtonHandler = _andoroidPhoneMain.GetComponent<MainScene.Processor>();
			_andoroidPhoneMain.SetActive(true);
            _androidPadMain.SetActive(false);
            _andoroidPhoneSettings.SetActive(true);
            _andoroidPadSettings.SetActive(false);
        }
		else
		{
			GetComponent<GSTouchManager>().defaultButtonHandler = _androidPadMain.GetComponent<MainScene.Processor>();
			
			_andoroidPhoneMain.SetActive(false);
			_androidPadMain.SetActive(true);
            _andoroidPhoneSettings.SetActive(false);
            _andoroidPadSettings.SetActive(true);
        }
    }
}
