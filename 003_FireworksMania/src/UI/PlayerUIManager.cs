/*
 * Ties the player's HUD to input handling. It shows the looked-at object's name, shows the
 * throwing-force view while the force is positive, toggles HUD canvases on a key, and opens the
 * inventory, tool menu and in-game menu through Doozy game events. Each menu change switches
 * InputManager's context and shows or hides both toggle tooltips. Opening the console saves the
 * input context and switches to text input; closing it restores the saved context.
 */
using Doozy.Engine;
using Doozy.Engine.UI;
using Doozy.Engine.Nody;
using FireworksMania.Common;
using FireworksMania.Core.Interactions;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using QFSW.QC;
using TMPro;
using UnityEngine;

namespace FireworksMania.UI
{
	public class PlayerUIManager : MonoBehaviour
	{
		/// <summary>
		/// Event names shared by the GameEventMessage senders and listeners here; a sender and a
		/// listener only pair up when the strings match exactly.
		/// </summary>
		public static class EventIds
		{
			public static readonly string ShowIngameMenu = "ShowIngameMenuId";
			public static readonly string HideIngameMenu = "HideIngameMenuId";			

			public static readonly string ShowInventory = "ShowInventory";
			public static readonly string HideInventory = "HideInventory";

			public static readonly string ShowToolMenu = "ShowToolMenu";
			public static readonly string HideToolMenu = "HideToolMenu";
		}

		[Header("General")]
		[SerializeField]
		private Canvas[] _hudCanvases;
		[SerializeField]
		private UIView _throwingForceView;
		/// <summary>
		/// Starts true, so the first hide-UI trigger disables every canvas and the second
		/// re-enables them.
		/// </summary>
		private bool _isHudShown = true;
		[Space]
		[Header("Info Views")]		
		[SerializeField]
		private UIView _objectInfoView;
		[SerializeField]
		private TextMeshProUGUI _objectInfoLabel;
		[Space]
		[Header("Tooltips")]
		public TooltipMetadata ToolMenuToggleToolTip;
		public TooltipMetadata InventoryToggleToolTip;
		private Player _player;
		/// <summary>
		/// Context saved when the console opens and restored when it closes; it stays GamePlay
		/// until the console first opens.
		/// </summary>
		private InputContext _inputContextPriorToConsoleShown = InputContext.GamePlay;
		// Unity Callbacks

		private void Awake()
		{
			_player = FindObjectOfType<Player>();

			if (_player == null)
			{
				Debug.LogError("Unable to find Player something is wrong");
			}
						
			if (_objectInfoLabel == null)
			{
				Debug.LogError("InteractableInfoLabel cannot be null");
			}

			_objectInfoView.Hide(true);
		}

		private void Start()
		{
			// Closed before the handlers below are attached, so this call does not reach
			// QuantumConsole_OnDeactivate.
			QuantumConsole.Instance.Deactivate();
			Messenger.AddListener<MessengerEventPlayerLookAtObject>(UpdateObjectInfoView);
			Messenger.AddListener<MessengerEventPickedUpObjectThrowingForceChanged>(PlayerUIManager_PickUpToolThrowingForceChanged);
			// Leaving the in-game menu or the inventory returns to GamePlay; the inventory
			// handlers also toggle the tooltips, which stay hidden while the inventory is open.
			Message.AddListener<GameEventMessage>(EventIds.HideIngameMenu, delegate { InputManager.Instance.SetContext(InputContext.GamePlay); });
			Message.AddListener<GameEventMessage>(EventIds.ShowIngameMenu, delegate { InputManager.Instance.SetContext(InputContext.GameMenu); });
			Message.AddListener<GameEventMessage>(EventIds.HideInventory, delegate { InputManager.Instance.SetContext(InputContext.GamePlay); ToolMenuToggleToolTip.Show(); InventoryToggleToolTip.Show(); });
			Message.AddListener<GameEventMessage>(EventIds.ShowInventory, delegate { InputManager.Instance.SetContext(InputContext.GameInventory); ToolMenuToggleToolTip.Hide(); InventoryToggleToolTip.Hide(); });

			// Handle keybordInput events

			InputManager.Instance.OnHideUITriggered.AddListener(() =>
			{
				if (_hudCanvases != null)
				{
					_isHudShown = !_isHudShown;

					for (var i = 0; i < _hudCanvases.Length; i++)
					{
						_hudCanvases[i].enabled = _isHudShown;
					}
				}
			});

			QuantumConsole.Instance.OnActivate += QuantumConsole_OnActivate;
			QuantumConsole.Instance.OnDeactivate += QuantumConsole_OnDeactivate;
			InputManager.Instance.OnConsoleToggled += () =>
			{
				if (QuantumConsole.Instance.IsActive)
				{
					QuantumConsole.Instance.Deactivate();
				}
				else
				{
					QuantumConsole.Instance.Activate();
				}
			};

			InputManager.Instance.OnInventoryButtonTriggered += () =>
			{
				// The inventory button is a toggle decided by the current input context: it hides
				// the inventory in GameInventory and shows it from any other context.
				if(InputManager.Instance.CurrentContext == InputContext.GameInventory)
				{
					GameEventMessage.SendEvent(EventIds.HideInventory);
				}
				else
				{
					GameEventMessage.SendEvent(EventIds.ShowInventory);
				}
			};

			// A canceled value of true hides the tool menu; false shows it.
			InputManager.Instance.OnToolMenuButtonTriggered += canceled =>
			{
				ToogleToolsMenu(canceled);
			};

			// Both tooltips end Start visible, matching their state whenever no menu is open.
			ToolMenuToggleToolTip.Show();
			InventoryToggleToolTip.Show();
		}

		private void QuantumConsole_OnDeactivate()
		{
			InputManager.Instance.SetContext(_inputContextPriorToConsoleShown);
		}

		private void QuantumConsole_OnActivate()
		{
			// Saved before switching, so closing the console returns to whatever was active, for
			// example GameInventory if the console opened over the inventory.
			_inputContextPriorToConsoleShown = InputManager.Instance.CurrentContext;
			InputManager.Instance.SetContext(InputContext.TextInput);
		}

		private void OnDestroy()
		{
			if (QuantumConsole.Instance != null)
			{
				QuantumConsole.Instance.OnActivate -= QuantumConsole_OnActivate;
				QuantumConsole.Instance.OnDeactivate -= QuantumConsole_OnDeactivate;
			}
		}

		private void PlayerUIManager_PickUpToolThrowingForceChanged(MessengerEventPickedUpObjectThrowingForceChanged arg)
		{
			// Any positive force shows the view; zero or a negative force hides it.
			if(arg.RelativeThrowingForce > 0f)
			{
				_throwingForceView.Show();
			}
			else
			{
				_throwingForceView.Hide();
			}
		}

		private void ToogleToolsMenu(bool canceled)
		{
			if (canceled)
			{
				HideToolsMenu();
				return;
			}

			ShowToolsMenu();
		}

		private void ShowToolsMenu()
		{
			InputManager.Instance.SetContext(InputContext.GameToolMenu);
			GameEventMessage.SendEvent(EventIds.ShowToolMenu);
			ToolMenuToggleToolTip.Hide();
			InventoryToggleToolTip.Hide();
		}

		private void HideToolsMenu()
		{
			InputManager.Instance.SetContext(InputContext.GamePlay);
			GameEventMessage.SendEvent(EventIds.HideToolMenu);
			ToolMenuToggleToolTip.Show();
			InventoryToggleToolTip.Show();
		}

		private void UpdateObjectInfoView(MessengerEventPlayerLookAtObject eventArgs)
		{
			// A null GameObject means nothing is looked at, so the label is cleared and the view
			// is hidden.
			if(eventArgs.GameObject == null)
			{
				_objectInfoLabel.text = string.Empty;
				_objectInfoView.Hide();
				return;
			}

			var objectInfoProvider = eventArgs.GameObject.GetComponent<IHaveObjectInfo>();

			if(objectInfoProvider != null)
			{
				_objectInfoLabel.text = objectInfoProvider.Name;
				_objectInfoView.Show();
			}
			else
			{
				// Objects without IHaveObjectInfo hide the view but keep the previous label text.
				_objectInfoView.Hide();
			}
		}
	}
}
