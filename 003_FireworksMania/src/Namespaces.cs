// Namespaces that files of the game import but that hold none of the parts this build needs.
namespace FireworksMania.Core.Extensions { }
namespace FireworksMania.Core.PlayerRig.Player { }
namespace FireworksMania.Core.UI { }
namespace FireworksMania.Core.UserGameData { }
namespace FireworksMania.Core.Utilities.Services { }
namespace FireworksMania.Core.Utilities.SingletonScripts { }
namespace FireworksMania.GamePlay { }
namespace FireworksMania.GameServices.Multiplayer { }
namespace FireworksMania.Replay { }
namespace Doozy.Engine.Nody { }
namespace Doozy.Engine.UI.Animation { }
namespace Unity.Networking.Transport.Error { }
