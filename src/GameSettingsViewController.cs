/*
 * Shows and edits the game settings: color pips, volume and push notification options. The fields
 * are filled before each appearance, and the background is resized after it appears, depending on
 * whether notification controls are shown. The push preferences are synchronized when the view
 * disappears.
 */
using UnityEngine;

public class GameSettingsViewController : ViewController {
    public Toggle PipsToggle;
    public Slider VolumeSlider;
    public PushNotificationSettingsController pushNotificationSettingsController;

    public GameObject notificationsControls;
    public tk2dSlicedSprite BGSprite;

    /// <summary>
    /// The amount the background shrinks when the notification controls are hidden.
    /// </summary>
    private float _notificationsHeightDifference = 50F;
    private float _initialBGHeight;
    private bool _areInitialValuesSet = false;

    public void Start() {
        PipsToggle.OnToggleChanged += PipsToggleChanged;
        VolumeSlider.OnValueChanged += VolumeSliderChanged;
    }

    // ------------------------
    // View Management
    // ------------------------

    public override void ViewWillAppear() {
        base.ViewWillAppear();
        PopulateFields();
    }

    public override void ViewDidAppear(bool fromBackButton) {
        base.ViewDidAppear(fromBackButton);

        // The initial height has to be captured before Layout runs, because Layout overwrites the
        // sprite's dimensions.
        SetInitialValues();
        Layout();
    }

    public override void ViewDidDisappear() {
        Device.Instance.PushNotificationPreferences.Synchronize();
    }

    private void PopulateFields() {
        PipsToggle.State = LocalUser.Instance.usesColorPips ? 1 : 0;
        VolumeSlider.Value = AppController.Instance.Volume;
        pushNotificationSettingsController.PopulateAllNotificationFields();
    }
    
    // ------------------------
    // Form Element Actions
    // ------------------------

    public void PipsToggleChanged(Toggle toggle, int selected) {
        // A state of 0 turns pips off, and any other state turns them on.
        if (selected == 0) {
            LocalUser.Instance.usesColorPips = false;
        }
        else {
            LocalUser.Instance.usesColorPips = true;
        }

        // The preference is sent to the server with the response ignored, and it is also saved
        // locally.
        LocalUser.Instance.PostPreferences((response) => {
            // Doesn't matter
        });
        
        LocalUser.Instance.Save();
    }

    public void VolumeSliderChanged(Slider slider) {
        AppController.Instance.Volume = slider.Value;
    }
    
    // ------------------------
    // Layout
    // ------------------------

    private void SetInitialValues() {
        // The height is read only on the first appearance, so later shrinks never become the new
        // baseline.
        if (_areInitialValuesSet == false) {
            _areInitialValuesSet = true;
            _initialBGHeight = BGSprite.dimensions.y;
        }
    }

    /// <summary>
    /// The new height comes from the stored initial height rather than the current one, so repeated
    /// calls do not compound. For example, 300 becomes 250 when the controls are hidden and goes
    /// back to 300 when they are shown.
    /// </summary>
    public void Layout() {
        Vector2 dimens = BGSprite.dimensions;
        if (pushNotificationSettingsController.ShouldShow) {
            notificationsControls.SetActive(true);
            BGSprite.dimensions = new Vector2(dimens.x , _initialBGHeight);
        }
        else {
            notificationsControls.SetActive(false);
            BGSprite.dimensions = new Vector2(dimens.x, _initialBGHeight - _notificationsHeightDifference);
        }
    }
}
