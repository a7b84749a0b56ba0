/*
 * Runs the startup screen: it logs in or creates an account, fetches login-refresh data, downloads
 * a patch manifest, checks for and applies file patches while showing progress, and then picks the
 * next game state. OnTransitionInFinished starts the StartupMain coroutine. StartupMain runs the
 * login flow, then GetStartupData, then the manifest download, update check and patching loops,
 * and ends in GoToShell. Two pieces of shared state link these steps. GetStartupData writes
 * m_updateUrl and the DataStore key "patchVersion", and StartupMain and GoToShell later read them.
 * Start loads the English text that every later label and popup string is looked up from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Unity.IO.Compression;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using MiniJSON;

public class StartupRoot : ShellRoot
{

		/// <summary>
		/// DataStore key that DoNewUserFlow sets to true and writes to disk once an account has
		/// been created.
		/// </summary>
		public const string DS_FIRST_TIME_USER = "firstTimeUser";

		/// <summary>
		/// Optional: ShowProgress and SetProgress check it for null, while the progress label is
		/// required.
		/// </summary>
		[SerializeField] private MeshRenderer m_progressMesh;
		[SerializeField] private TextMeshProUGUI m_progressLabel;
		[SerializeField] private TextMeshProUGUI m_statusLabel;
	
		public override int NumScreensAtWhichBackQuits { get { return 0; } }

		/// <summary>
		/// Non-null only when GetStartupData finds the client older than the server's minimum
		/// version. StartupMain then skips patching, and GoToShell routes to the force-update
		/// popup.
		/// </summary>
		private string m_updateUrl = null;

		protected override void Awake() {
				base.Awake();
		}

		public override void Initialize(StateParameters parameters) {
				base.Initialize(parameters);
		}

		private void Start() {
			// Language is fixed, so the path resolves to Common/Localizations/TextStrings_en.txt.
			string lang = "en";

			string tempTextFilePath = "Common/Localizations/TextStrings_" + lang + ".txt";
			string file = GameMaster.Instance.FilePatcher.LoadStringFromFile(tempTextFilePath);
			Localization.Instance.LoadText(file);
			GameUtil.LoadLocalizedStrings(gameObject);

			// The progress display starts at 0% and stays hidden until patching begins.
			SetProgress(0.0f);
			ShowProgress(false);

			// Reachability only chooses the status text here; the startup flow runs either way.
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				// No network
				m_statusLabel.text = Localization.Instance.Get("strStartupNoNetwork");
			}
			else {
				// Has Network
				m_statusLabel.text = Localization.Instance.Get("strStartupConnecting");
			}
		}

		public override void OnTransitionInFinished() {
				base.OnTransitionInFinished();

				// The whole startup sequence begins only after the screen's transition-in
				// completes.
				StartCoroutine(StartupMain());
		}

		private void ShowProgress(bool show) {
				m_progressLabel.gameObject.SetActive(show);
				if (m_progressMesh != null) {
						m_progressMesh.gameObject.SetActive(show);
				}
		}

		/// <summary>
		/// Expects pct in 0..1 and truncates the label, e.g. 0.456 gives "45%". The mesh is raised
		/// from one full height below its rest point to zero offset, so at pct 1 both the texture
		/// offset and the y position reach 0.
		/// </summary>
		private void SetProgress(float pct) {
				int pctNum = (int)(pct * 100f);
				m_progressLabel.text = pctNum + "%";

				if (m_progressMesh != null) {

					Transform meshTrans = m_progressMesh.transform;
					float height = meshTrans.localScale.y;

					// The texture scrolls with the fill, e.g. pct 0.25 gives an offset of (0,
					// -0.75).
					m_progressMesh.material.mainTextureOffset = new Vector2(0f, -1.0f + pct);
					// With height 2 and pct 0.25, local y becomes (-1 + 0.25) * 2 = -1.5.
					meshTrans.localPosition = MathUtil.ChangeY(meshTrans.transform.localPosition, (-1f + pct)*height);
				}
		}

		private IEnumerator StartupMain() {
				var networkManager = GameMaster.Instance.NetworkManager;

				// Log in
				if (!String.IsNullOrEmpty(networkManager.UserId) && !String.IsNullOrEmpty(networkManager.UserSecret)) {
						Debug.Log("Doing existing user flow: " + networkManager.UserId);
						yield return StartCoroutine(DoExistingUserFlow());
				}
				else {
						Debug.Log("Doing new user flow");
						yield return StartCoroutine(DoNewUserFlow());
				}

		// Run the startup request
		yield return StartCoroutine(GetStartupData());

		// A required client update takes precedence over patching; GoToShell shows the update
		// popup instead.
		if(m_updateUrl != null)
		{
		yield return StartCoroutine(CardPortrait.PreloadTinyTextures());
				GoToShell();
				yield break;
		}

        m_statusLabel.text = Localization.Instance.Get("strStartupConnecting");

        string startupText = "{}";
        Dictionary<string, object> startupJsonData = null;

        // Read after GetStartupData so it reflects the server's ActualPatchVersionToUse; "0" is
        // the fallback when no version is stored.
        string patchVersion = DataStore.Instance.Get<string>("patchVersion", null); 
    
        if (patchVersion == null) {
            Debug.LogError("No patchVersion found, it should have been set from TRefreshLogin!");
            patchVersion = "0";
        }

        YahooNetworkManager.IsNewPatchVersionAvailable = false;

		// Download retry loop: a confirmed retry popup continues it, and the break at its end is
		// reached only after a successful download.
		for(;;) //infinite loop for retrying the startup json download
		{
            // With patchVersion "12" this requests "/patches/12/manifest.bin" through the network
            // manager's URL builder.
            string manifestURL = GameMaster.Instance.NetworkManager.GetURL("/patches/" + patchVersion + "/manifest.bin");

    		using (WWW urlRequest = new WWW(manifestURL)) {
    				// Yielding the WWW object suspends the coroutine until the download finishes
    				// or fails.
    				yield return urlRequest;

    				Debug.Log("Download finished - " + manifestURL);
    				if (String.IsNullOrEmpty(urlRequest.error)) {

    					// The body is treated as raw deflate data and inflated in 1024-byte chunks
    					// into memory.
    					byte[] compressedBytes = urlRequest.bytes;
    					try
    					{
    						using(MemoryStream inputStream = new MemoryStream(compressedBytes, false))
    						{
    							using(DeflateStream deflateStream = new DeflateStream(inputStream, CompressionMode.Decompress))
    							{
    								using(MemoryStream decompressedStream = new MemoryStream())
    								{
    									byte[] buffer = new byte[1024];
    									int i = deflateStream.Read(buffer, 0, buffer.Length);
    									while( i > 0 )
    									{
    										decompressedStream.Write(buffer, 0, i);
    										i = deflateStream.Read(buffer, 0, buffer.Length);
    									}
    									
										// GetBuffer returns the stream's backing array, which can
										// be longer than the data written, so decoding is limited
										// to the stream's Length.
										byte[] fullBuffer = decompressedStream.GetBuffer();
										startupText = Encoding.UTF8.GetString(fullBuffer, 0, (int)decompressedStream.Length);
    								}
    							}
    						}
    					}
    					catch(Exception e)
    					{
    						// If inflating throws, the response is decoded as plain text instead,
    						// so an uncompressed manifest still parses.
    						Debug.LogError("Could not decompress manifest, will attempt to read as string - " + e);
    						startupText = urlRequest.text;
    					}
    					

    					// The result is null when the text is not a JSON object. That case is only
    					// logged, and the null manifest still goes on to the update check.
    					startupJsonData = Json.Deserialize(startupText) as Dictionary<string, object>;


    					if (startupJsonData == null) {
    							Debug.LogError("Startup request success, but it didnt have proper json data:\n" + startupText);
    					}

    				}
    				else {
                        // In debug builds a failed download goes straight to the shell instead of
                        // offering a retry.
                        if (Debug.isDebugBuild) {
                            Debug.LogWarning("Startup failed, but continuing anyways since in DEBUG mode (in case this is run from outside grab office) - " + urlRequest.error);
                            yield return StartCoroutine(CardPortrait.PreloadTinyTextures());
                            GoToShell();
                            yield break;
                        }

                        // Request failed, it could be due to network errors, so show a retry popup
                        // popup, telling them to try again
                        var popupResult = new SimplePopupOutput();
                        yield return StartCoroutine(SimplePopup.CreateAndShowYesNoPopup(Localization.Instance.Get("strErrorStartupNoNetworkTitle"), Localization.Instance.Get("strStartupNoNetworkPopupRetry"), popupResult));

                        // Retry - stay on this page, which will have the network check happen again when it comes in
                        if (popupResult.Confirmed) {
                            // Retrying requests the same manifest URL again.
                            continue;
                        }
                        else {
                            yield return StartCoroutine(CardPortrait.PreloadTinyTextures());
                            GoToShell();
                            yield break;
                        }                        
    				}
    		}
    		break;
		}
		
        Debug.Log("Startup done: " + startupText.Length);

		// Update-check retry loop: a confirmed popup reruns CheckForUpdates with the same manifest
		// data.
		for(;;){
    		var manifestJsonData = startupJsonData; 
    		if (manifestJsonData == null) {
    			Debug.LogError("There was no manifest data from startup");
    		}

    		var updateCheckOutput = new FilePatcher.UpdateCheckOutput();
    		GameMaster.Instance.FilePatcher.CheckForUpdates(manifestJsonData, updateCheckOutput);
    		// CheckForUpdates reports completion through the output object, which is polled once
    		// per frame.
    		while (!updateCheckOutput.Done) {
    				yield return null;
    		}

    		// Check if there are new updates to be downloaded
    		if (updateCheckOutput.Status == FilePatcher.StatusType.Success) {
    				Debug.Log("Check complete, new updates = " + updateCheckOutput.UpdatesAvailable);
    				// With no updates the game goes to the shell; when updates exist, control
    				// falls through to the break below and into patching.
    				if (!updateCheckOutput.UpdatesAvailable) {
    						yield return StartCoroutine(CardPortrait.PreloadTinyTextures());
    						GoToShell();
    						yield break;
    				}
    		}
    		else {
                var popupOutput = new SimplePopupOutput();
                yield return StartCoroutine(SimplePopup.CreateAndShowYesNoPopup(Localization.Instance.Get("strErrorStartupNoNetworkTitle"), Localization.Instance.Get("strStartupNoNetworkPopupRetry"), popupOutput));

                if (popupOutput.Confirmed) {
                    continue;
                }
                else {
                    // Declining leaves the player on this screen with the no-network message, and
                    // the coroutine ends without a state change.
                    m_statusLabel.text = Localization.Instance.Get("strStartupNoNetwork");
    				Debug.Log("Error checking patch, just do nothing I guess - " + updateCheckOutput.Status);
    				yield break;
                }
    		}
    		break;
		}
		
        Debug.Log("Patching now...");
        var patchOutput = new FilePatcher.PatchOutput();
        GameMaster.Instance.FilePatcher.BeginPatching(patchVersion, 0, patchOutput);

		// Both placeholders are filled with empty strings until a time estimate is available.
		m_statusLabel.text = String.Format(Localization.Instance.Get("strPatchingFull"), string.Empty, string.Empty);
		ShowProgress(true);

		// Starting at -1 makes the first progress reading always differ, so the bar is drawn on
		// the first frame.
		float lastProgress = -1.0f;
		float lastTimeCheck = Time.time;
		bool firstProgressCheck = true;
		while (!patchOutput.Done) {
				float progress = GameMaster.Instance.FilePatcher.GetProgress();
				if (progress != lastProgress) {
						lastProgress = progress;
						SetProgress(progress);
				}

		// The first time estimate is shown after 10 seconds, then every 5. lastTimeCheck resets
		// only on a non-negative estimate, so a negative one is queried again on the next frame.
		if((Time.time - lastTimeCheck) >= (firstProgressCheck == true ? 10.0f : 5.0f))
		{	
			firstProgressCheck = false;
			float timeRemaining = GameMaster.Instance.FilePatcher.GetTimeRemaining();
			if(timeRemaining >= 0.0f)
			{
				Debug.Log("updating time remaining raw time left: " + timeRemaining);
				// Rounds to the nearest 5 seconds, e.g. 37 / 5 = 7.4, which rounds to 7 and gives
				// 35, while 38 gives 40.
				timeRemaining = Mathf.Round(timeRemaining / 5.0f) * 5.0f; 
				// Under a minute the estimate is shown as seconds with the localized abbreviation;
				// longer times are formatted by GameUtil.ConvertTime.
				if(timeRemaining < 60.0f)
				{
					m_statusLabel.text = String.Format(Localization.Instance.Get("strPatchingFull"), timeRemaining, Localization.Instance.Get("strAbbrSecond"));
				}
				else
				{
					m_statusLabel.text = GameUtil.ConvertTime(Localization.Instance.Get("strPatchingFull"), timeRemaining, false);
					
				}	

				lastTimeCheck = Time.time;
			}
		}

				yield return null;
		}

		// Success reports a "patchingDone" analytic event with the patch version before leaving
		// for the shell.
		if (patchOutput.Status == FilePatcher.StatusType.Success) {
						var paramObj = new Dictionary<string, object>();
						paramObj.Add("version", patchVersion);
						SendAnalytic.Send("patchingDone", paramObj);

						yield return StartCoroutine(CardPortrait.PreloadTinyTextures());
						GoToShell();
						yield break;
		}
		else {
						var paramObj = new Dictionary<string, object>();
						paramObj.Add("version", patchVersion);
						paramObj.Add("status", patchOutput.Status.ToString());
						SendAnalytic.Send("patchingError", paramObj);

						//set the bottom text to say there was an error patching.
						m_statusLabel.text = Localization.Instance.Get("strPatchingError");

						//Get's the patch fail reason and converts it to a string.
						string patchFailStatus = patchOutput.Status.ToString();

						Debug.LogError("Patch failed for reason " + patchFailStatus);

						string patchFailedRetryString = Localization.Instance.Get("strStartupPatchErrorRetry");
						var popupResult = new SimplePopupOutput();
						yield return StartCoroutine(SimplePopup.CreateAndShowYesNoPopup(Localization.Instance.Get("strErrorStartupPatchErrorTitle"), patchFailedRetryString, popupResult));
						// Retrying runs the whole of StartupMain again, including login and the
						// startup request, as a nested coroutine. Declining leaves the patch error
						// text on screen.
						if (popupResult.Confirmed) {
								yield return StartCoroutine(StartupMain());
						}
						yield break;
		}
	}	
	
	
/// <summary>
/// Repeats the username login until it returns Ok. An invalid-login result shows a popup, runs the
/// new-user flow and then tries the login again with the network manager's current credentials. Any
/// other failure shows a retry popup and tries again.
/// </summary>
private IEnumerator DoExistingUserFlow() {
		var networkManager = GameMaster.Instance.NetworkManager;
		m_statusLabel.text = Localization.Instance.Get("strStartupConnecting");
		bool success = false;

		while (!success) {
				var login = new TUsernameLogin(networkManager.UserId, networkManager.UserSecret);
				yield return networkManager.SendRequest(login);

				var status = login.ResponseStatus;
				if (status == YahooNetworkRequestStatus.Ok) {
						success = true;
				}
				else {
                    if(status == YahooNetworkRequestStatus.ErrorInvalidLogin) {
                        string invalidLoginText = Localization.Instance.Get("strStartupCorruptedAccountLogin");

                        yield return StartCoroutine(SimplePopup.CreateAndShowOkPopup(Localization.Instance.Get("strErrorStartupCorruptedAccountTitle"), invalidLoginText, null));
    
                        yield return StartCoroutine(DoNewUserFlow());
                    }
                    else {
                        string accountFailedRetryString = Localization.Instance.Get("strStartupNoNetworkPopupRetry");
                        var retryPopupResult = new SimplePopupOutput();
                        yield return StartCoroutine(SimplePopup.CreateAndShowOkPopup(Localization.Instance.Get("strErrorStartupNoNetworkTitle"), accountFailedRetryString, retryPopupResult));
                    }
				}
		}

		if (success) {
				yield break;
		}

		Debug.LogWarning("Failed to log in as existing user, will just sit here now");
}

/// <summary>
/// Each round makes up to 20 account-creation attempts, each with freshly generated credentials,
/// and stops at the first Ok. After 20 failures it shows a popup and starts another round. On
/// success it sends a "newAccount" event and persists the first-time-user flag.
/// </summary>
private IEnumerator DoNewUserFlow() {
		var networkManager = GameMaster.Instance.NetworkManager;
		m_statusLabel.text = Localization.Instance.Get("strCreatingAccount");
		bool success = false;
		while (!success) {
				var status = YahooNetworkRequestStatus.Ok;
				for (int i = 0; i < 20; i++) {
						string generatedUserId;
						string generatedUserSecret;
						networkManager.GenerateNewLogin(out generatedUserId, out generatedUserSecret);
						Debug.Log("Trying to create new account: " + generatedUserId);

						var newAccount = new TNewAccount(generatedUserId, generatedUserSecret);
						yield return networkManager.SendRequest(newAccount);

						status = newAccount.ResponseStatus;
						if (status == YahooNetworkRequestStatus.Ok) {
								Debug.Log("Created new account!");
								success = true;
								break;
						}
				}

				// you failed to create an account. 
				if (!success) {
					// The popup is chosen from the last attempt's status: ErrorRegistration gets
					// the account-failed texts, and any other failure gets the no-network texts.
					string titleText = status == YahooNetworkRequestStatus.ErrorRegistration ? "strErrorNewAccountFailedTitle" : "strErrorStartupNoNetworkTitle";
					string strReasonText = status == YahooNetworkRequestStatus.ErrorRegistration ? "strStartupNewAccountFailedRetry" : "strStartupNoNetworkPopupRetry";
					string accountFailedRetryString = Localization.Instance.Get(strReasonText);
					var retryPopupResult = new SimplePopupOutput();
					yield return StartCoroutine(SimplePopup.CreateAndShowOkPopup(Localization.Instance.Get(titleText), accountFailedRetryString, retryPopupResult));
				}
		}

		if (success) {
				SendAnalytic.Send("newAccount", new Dictionary<string, object>());

				var ds = DataStore.Instance;
				ds.Save(DS_FIRST_TIME_USER, true);
				ds.SynchToDisk();
				yield break;
		}

		Debug.LogWarning("Failed to create new account, will just sit here now");
}

/// <summary>
/// Sends the login refresh until it succeeds and stores its rewards and patch version locally. It
/// stops early if the client is below the minimum version. Otherwise it refreshes social and
/// visitor data and requests helper data for every distinct player id that is known.
/// </summary>
private IEnumerator GetStartupData() {
		//go through network manager, send login request, recieve data
		var networkManager = GameMaster.Instance.NetworkManager;
		var pd = GameMaster.Instance.LocalPlayerData;

        // Local Timezone
        TimeZone localZone = TimeZone.CurrentTimeZone;
        // Offset in minutes, e.g. UTC-5 gives -300, passed to the login refresh.
        TimeSpan currentOffset = localZone.GetUtcOffset(DateTime.Now);
        Debug.Log("timezone UTC offset: " + currentOffset.TotalMinutes);        
		
        // Locale
        const string languageCode = "en";
        string platform = "unknown";

            // The platform string sent to the server is always "android" here.
            platform = "android";

        string clientVersion = TrackedBundleVersion.Current.version;

        TLoginRefresh loginRefresh = null;
        for(;;)
        {
            // Re-read on every attempt; null when no patch version has been stored yet.
            string patchVersionToRequest = DataStore.Instance.Get<string>("patchVersion", null);

            loginRefresh = new TLoginRefresh((int)currentOffset.TotalMinutes, languageCode, platform, clientVersion, patchVersionToRequest);

            yield return networkManager.SendRequest(loginRefresh);
    		if (!loginRefresh.Success) {
                // everything failed. request a retry and try again
                Debug.LogWarning("warning: loginRefresh failed");

                string failedRetryString = Localization.Instance.Get("strStartupNoNetworkPopupRetry");
                var retryPopupResult = new SimplePopupOutput();
                yield return StartCoroutine(SimplePopup.CreateAndShowOkPopup(Localization.Instance.Get("strErrorStartupNoNetworkTitle"), failedRetryString, retryPopupResult));
            }
            else
            {
                break;
            }	
        }
        
			

        if (loginRefresh != null) {
                var ds = DataStore.Instance;

                // Save some information locally from this response
                if (loginRefresh.DailyLoginRewards != null) {
                    ds.Save("dailyLoginRewardsToShow", loginRefresh.DailyLoginRewards.ExportToJSON());
                }

                if (loginRefresh.HelperRewards != null) {
                    ds.Save("helperRewardsToShow", loginRefresh.HelperRewards.ExportToJSON());
                }
        
        		// A zero helper point count is not saved.
        		if(loginRefresh.HelperPoints != 0){
          			ds.Save("helperPointsToShow", loginRefresh.HelperPoints);
        		}

                ds.SynchToDisk();
    		}

    		string minReqVersion = loginRefresh.MinRequiredVersion;
    		if (!String.IsNullOrEmpty(minReqVersion)) {
    				Debug.Log("ClientVersion=" + clientVersion + " MinVersion=" + minReqVersion);

    				var minVersionInfo = new TrackedBundleVersionInfo(minReqVersion);
    				// When the client is too old, the update URL is recorded and the coroutine
    				// stops. The patch version save, social refresh and helper requests below are
    				// then skipped.
    				if (TrackedBundleVersion.Current.Before(minVersionInfo)) {

    						Debug.Log("TODO - Show update popup - Download URL = " + loginRefresh.UpdateURL);
    						m_updateUrl = loginRefresh.UpdateURL;

    						yield break;
    				}
    		}

    		string patchVersionToUse = loginRefresh.ActualPatchVersionToUse;
    		if (!String.IsNullOrEmpty(patchVersionToUse)) {
    				Debug.Log("Should use patch " + patchVersionToUse);

    				var ds = DataStore.Instance;
    				// This saved value is what StartupMain reads to build the manifest URL and
    				// begin patching.
    				ds.Save("patchVersion", patchVersionToUse);
    				ds.SynchToDisk();
    		}


    		//Get the social Data
    		var getSocial = new TGetSocial();
    		yield return networkManager.SendRequest(getSocial);


    		//the friends and visitors lists should only have friends and visitors without any helper data outside of the #.
    		//so we should get helper data from them after they get updated.

    		//Get the visitors Data
    		var refreshVisitors = new TRefreshVisitors();
    		yield return networkManager.SendRequest(refreshVisitors);


    		// Ids are collected from message senders, then friends, then visitors, and Contains
    		// keeps each id once. For example, a friend who also sent a message appears a single
    		// time, in the sender position.
    		var playerIds = new List<string>();

    		foreach (var message in pd.AllMessages) {
    				if (!playerIds.Contains(message.SendingPlayerId)) {
    						playerIds.Add(message.SendingPlayerId);
    				}
    		}
    		foreach (var friend in pd.Friends) {
    				if (!playerIds.Contains(friend)) {
    						playerIds.Add(friend);
    				}
    		}
    		foreach (var visitor in pd.Visitors) {
    				if (!playerIds.Contains(visitor)) {
    						playerIds.Add(visitor);
    				}
    		}
    		var getHelper = new TGetHelper(playerIds.ToArray(), null, null);
    		yield return networkManager.SendRequest(getHelper);

    		//Get the Helper data for the message sender, friends, and visitors.  already applied a distinct, to remove duplicates.
    		GameMaster.Instance.SavePlayerData();

}


/// <summary>
/// Clears cached JSON, unloads unused assets and loads game data, then picks the next state in
/// priority order. A pending update goes first, then an account with no starter set, then an
/// in-progress tutorial mission, and otherwise the menu.
/// </summary>
private void GoToShell() {
        Debug.Log("GoToShell");

        GameUtil.ClearCachedJSONs();

		Resources.UnloadUnusedAssets();

		GameMaster.Instance.LoadGameData();	

		ShellRootParameters parameters = null;

		PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;

		if(m_updateUrl != null)
		{
			PostBattleMessagingParameters pbmp = new PostBattleMessagingParameters();
			List<string> screenList = new List<string>();
			screenList.Add("forceUpdatePopup");
			pbmp.screenList = screenList;
			ForceUpdatePopupParameters parm = new ForceUpdatePopupParameters();
			parm.updateUrl = m_updateUrl;
			pbmp.screenListParameters.Add(parm);

			// The update popup is shown through the post-battle messaging state as a one-screen
			// list carrying the URL.
			StateBehavior.RunState("postBattleMessaging", pbmp);
		}
		else if(String.IsNullOrEmpty(pd.TutorialData.StarterSet)){
			NewAccountSetupParameters nasp = new NewAccountSetupParameters();
			StateBehavior.RunState("newAccountSetup", nasp);
		}
		else if (!String.IsNullOrEmpty(pd.TutorialData.CurrentTutorial)) {

			TutorialManager.TutorialMission tutorialMission = GameMaster.Instance.TutorialManager.GetMission(pd.TutorialData.CurrentTutorial);
			if (tutorialMission != null) {
				// Only battle-type tutorial missions start a battle; other types go to the menu.
				if(tutorialMission.Type == "battle")
            	{
					BattleRootParameters battleRootParameters = tutorialMission.CreateBattleParameters();

				    StartCoroutine(StartTutorial(battleRootParameters));
            	}
            	else
            	{
					StateBehavior.RunState("menu", parameters);
            	}
			}
			else{
				Debug.LogError("Could not find tutorial mission " + pd.TutorialData.CurrentTutorial);
				StateBehavior.RunState("menu", parameters);
			}
		}
		else {
			StateBehavior.RunState("menu", parameters);
		}
}
	
/// <summary>
/// Sends the start-battle request until it succeeds, copying the returned instance code into the
/// parameters, then loads the game. Each failure shows an error popup and waits for it to close
/// before retrying.
/// </summary>
private IEnumerator StartTutorial(BattleRootParameters brp)
{
		bool tryAgain = true;
		while (tryAgain) {

        TStartBattle transaction = new TStartBattle(0, brp.DungeonStory.StoryId , brp.Act, brp.Chapter,null,0u);


				var networkManager = GameMaster.Instance.NetworkManager;
				yield return networkManager.SendRequest(transaction);

				if (transaction.Success) {
						brp.InstanceCode = transaction.InstanceCode;
						break;
				}
				else {
						//Error check to see if instance is full or if there was another error!
						var epp = new ErrorPopupParameters();
						epp.title = Localization.Instance.Get("strErrorStartGameTitle");
						epp.failReason = String.Format(Localization.Instance.Get("strErrorStartGameBody"), transaction.ErrorCodeString);
						StateBehavior.RunState("errorPopupNoPush", epp);

						// Wait until popup is gone
						while (m_screenStack.Count > 0) {
								yield return null;
						}
				}
		}

		StateBehavior.RunState("gameLoading", brp);
}

    /// <summary>
    /// Escape quits the application outright, and the base handler still runs afterwards.
    /// </summary>
    public override void OnKeyPressed(KeyCode key) {
      if (key == KeyCode.Escape) {
        UnityEngine.Application.Quit();
      }
      base.OnKeyPressed(key);
    }
}
