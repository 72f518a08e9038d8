// Namespaces that files of the library import but that hold none of the parts this build needs.
namespace UMod.Building { }
namespace UMod.HotReloading.Watchers { }
namespace UMod.Interface.Assets { }
namespace UMod.Shared.Exceptions { }
namespace UMod.Utility { }
