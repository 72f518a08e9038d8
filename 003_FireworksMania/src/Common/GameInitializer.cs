using Doozy.Engine.UI;
using Doozy.Engine.UI.Animation;
using FireworksMania.Core;
using FireworksMania.Core.Messaging;
using FireworksMania.Initialization;
using Steamworks;
using UnityEngine;
using UnityEngine.Audio;

namespace FireworksMania.Common
{
    /// <summary>
    /// Applies saved settings and checks Steam ownership at startup. Any failed Steam step
    /// broadcasts a load of the "UnableToConnect" scene.
    /// </summary>
    public class GameInitializer : MonoBehaviour {

        public AudioMixer MasterAudioMixer;

        [Header("SteamManager")]
        [Tooltip("If true, adds SteamManager component to this gameobject")]
        [SerializeField]
        private bool _loadSteamManagerInEditor;
        /// <summary>
        /// SteamManager is added here so that it exists before Start reads
        /// SteamManager.Initialized.
        /// </summary>
        private void Awake()
        {
            if (IsSteamManagerEnabled_Really() && SteamManager.Instance == null)
            {
                gameObject.AddComponent<SteamManager>();
            }
            
            //this needs to happen in Awake() - because Start() of some other classes use these values of CoreSettings already
            GlobalSettings.ApplyGlobalSettingsToCoreSettings();
        }
        void Start()
        {
            // Start stops with an exception here without the mixer; SettingsManager applies the saved settings to it.
            if (MasterAudioMixer == null)
            {
                throw new UnityException("Missing initial MasterAudioMixer - game can't start");
            }

            if (IsSteamManagerEnabled_Really())
            {
                if (SteamManager.Initialized)
                {
                    // Your SteamManager is Initialized
                    byte[] byTicket = new byte[1024];
                    System.UInt32 nReal;

                    // nReal receives the ticket length actually written, which can be less than
                    // the 1024-byte buffer.
                    SteamUser.GetAuthSessionTicket(byTicket, 1024, out nReal);

                    SteamUser.BeginAuthSession(byTicket, (int)nReal, SteamUser.GetSteamID());

                    //To check if player owns the game or an DLC
                    if (SteamUser.UserHasLicenseForApp(SteamUser.GetSteamID(), new AppId_t(1079260u)) == EUserHasLicenseForAppResult.k_EUserHasLicenseResultHasLicense)
                    {

                        // Both branches end the session and cancel the ticket. Only the no-license
                        // branch then goes to the failure scene.
                        SteamUser.EndAuthSession(SteamUser.GetSteamID());

                        //Note from SteamWork's doc:
                        //"It's a good idea to cancel the outstanding session ticket handle as soon as it is no longer needed. This will allow the Steam client to immediately close the connection to the ticket's creator (if this is the last ticket for them) so we can free up some resources."
                        SteamUser.CancelAuthTicket(new HAuthTicket(nReal));
                        return;
                    }
                    else
                    {
                        SteamUser.EndAuthSession(SteamUser.GetSteamID());
                        SteamUser.CancelAuthTicket(new HAuthTicket(nReal));
                        HandleSteamInitializationFailed();
                    }
                }
                else
                {
                    HandleSteamInitializationFailed();
                }
            }
        }

        /// <summary>
        /// Outside the editor this is always true. In the editor it is true only when
        /// _loadSteamManagerInEditor is ticked.
        /// </summary>
        private bool IsSteamManagerEnabled_Really()
        {
            return !(Application.isEditor) || (Application.isEditor && _loadSteamManagerInEditor);
        }


        private void HandleSteamInitializationFailed() {
            Messenger.Broadcast(new MessengerEventLoadScene("UnableToConnect"));
        }
    }
}
