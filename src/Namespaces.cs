// Namespaces that scripts import and use nothing from; declared so the imports resolve.
namespace TMPro { }
namespace CartoonFX { }
namespace UnityEngine.AI { }
namespace UnityEngine.Windows { }
