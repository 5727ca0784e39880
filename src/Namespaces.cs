// Own namespaces that files name in a `using` but that hold none of the types those files use;
// each needs one type to exist.
namespace Const { internal static class ConstNamespace { } }                       // UIManager
namespace Data { internal static class DataNamespace { } }                         // HomePage
namespace Yields { internal static class YieldsNamespace { } }                     // HomePage
namespace Extensions { internal static class ExtensionsNamespace { } }             // dialogs (InputDialog, ...)
namespace Layout { internal static class LayoutNamespace { } }                     // dialogs (InputDialog, ...)
namespace Stores { internal static class StoresNamespace { } }                     // PanelMissionDialog, SleeveDetailDialogData
namespace UnityUtils { internal static class UnityUtilsNamespace { } }             // MultiRankMatchPage
namespace CommonScript { internal static class CommonScriptNamespace { } }         // BattleResultRankmatchPage
namespace Sifas.MasterDataSchema.Type { internal static class TypeNamespace { } }   // NotificationItem, MissionItem
