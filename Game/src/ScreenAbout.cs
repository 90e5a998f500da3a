/*
 * Drives the about screen: it shows the version and last sync date, offers a confirmed progress
 * reset, and runs a cloud sync toggle. The toggle shows on only when cloud support, the saved
 * setting and an authenticated social account all hold. Enabling sync while signed out starts
 * authentication and a loading state, which OnAuthenticationFinished clears at once on success or
 * half a second later on failure. The authentication handler is attached on appearing and detached
 * on disappearing.
 */
using GarleVia.Libraries.Flow3D;
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using UnityEngine;
using UnityEngine.UI;

public class ScreenAbout : TweenGUIScreen
{
    public Text textVersion;
    public Text textLastSync;
    public ButtonCloudSync buttonCloudSync;

    protected override void OnAppearing(object objParam)
    {
        App.current.screenTitle = string.Empty;

        if (textVersion != null)
            textVersion.text = string.Format(I2.Loc.ScriptLocalization.Format.Version, NativeUtils.AppVersionName);

        // The button is only hidden; it is still updated below, where isOn stays false because
        // cloud sync is unsupported.
        if (!PlayerProgressManager.current.supportsCloudSync)
            buttonCloudSync.gameObject.SetActive(false);

        SocialManager.current.AuthenticationFinished += OnAuthenticationFinished;

        buttonCloudSync.isLoading = false;
        UpdateCloudSyncToggle();
        UpdateLastSyncDate();
    }

    protected override void OnDisappearing()
    {
        SocialManager.current.AuthenticationFinished -= OnAuthenticationFinished;
    }

    public void ResetPackProgress()
    {
        NativeUtils.ShowConfirmNativeDialog(string.Empty, I2.Loc.ScriptLocalization.Reset_Progress_Confirm_Message, I2.Loc.ScriptLocalization.OK, I2.Loc.ScriptLocalization.Cancel, (result) =>
        {
            bool solvedAll = false;

            // check if all free puzzles are solved
            int stars = PlayerProgressManager.current.ComputeGlobalProgress().GetCategory(PackCategory.Classic).StarsFreeOnly;
            int maxStars = LevelPacks.Info.GetCategory(PackCategory.Classic).TotalStars_FreeOnly;
            // Stars are read before the reset clears them, and the report is sent only after the
            // reset.
            if (result == true && stars >= maxStars)
            {
                // Counted only for a confirmed reset with all free Classic stars earned.
                DataManager.current.solvedAllResetCount.Value++;
                solvedAll = true;
            }

            if (result == true)
                PlayerProgressManager.current.ResetAllPackProgress();

            if (solvedAll)
                AppSocialManager.current.Report_Puzzles();
        });
    }

    public void CloudSyncButton_Click()
    {
        // The new setting is the opposite of what the button shows, not of the stored value.
        bool cloudSyncEnabled = !buttonCloudSync.isOn;
        DataManager.current.cloudSyncEnabled.Value = cloudSyncEnabled;
        PlayerProgressManager.current.pushDataOnNextSync = true;
        UpdateCloudSyncToggle();

        if (cloudSyncEnabled && !SocialManager.current.IsAuthenticated)
        {
            // Cancels a delayed hide left by an earlier failed attempt so it cannot clear this
            // attempt's loading state.
            CancelInvoke(nameof(HideLoadingIcon));
            buttonCloudSync.isLoading = true;
            SocialManager.current.Authenticate();
        }
    }

    private void OnAuthenticationFinished(bool success)
    {
        if (success)
            HideLoadingIcon();
        else
            Invoke(nameof(HideLoadingIcon), 0.5f);

        UpdateCloudSyncToggle();
    }

    private void HideLoadingIcon()
    {
        buttonCloudSync.isLoading = false;
    }

    private void UpdateCloudSyncToggle()
    {
        buttonCloudSync.isOn = PlayerProgressManager.current.supportsCloudSync && DataManager.current.cloudSyncEnabled.Value && SocialManager.current.IsAuthenticated;
    }

    private void UpdateLastSyncDate()
    {
        var lastSync = PlayerProgressManager.current.lastPlayerProgressSyncDate;
        textLastSync.text = lastSync.HasValue ? "Last sync: " + lastSync.Value.ToShortDateString() : string.Empty;
    }
}
