// Stand-ins for outside libraries that src names only in a `using` (no type of theirs is used): each namespace needs one type to exist.
namespace Branch { internal static class BranchNamespace { } }                   // Branch Metrics SDK
namespace Doozy.Engine.UI { internal static class DoozyNamespace { } }           // Doozy UI
namespace MiniJSON { internal static class MiniJsonNamespace { } }               // MiniJSON
namespace cridecoder { internal static class CriDecoderNamespace { } }           // CRI decoder
namespace BlueOnyx { internal static class BlueOnyxNamespace { } }               // outside library named only in SoloTopPage.cs
namespace UnityEngine.UI.Extensions { internal static class UIExtensionsNamespace { } } // Unity UI Extensions
