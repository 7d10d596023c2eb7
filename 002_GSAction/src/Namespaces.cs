// Namespaces that the game names only in `using` directives; nothing in them is used.
namespace GSAnchor { }
namespace GSAssets { }
namespace GSActionTargets { }
namespace tk2dLayout { }
namespace GSEC { }
namespace GameSize { }
namespace Tools { }
namespace Telnevo { }
namespace UPAPurchaser { }
namespace InAppPurchasingEx { }
namespace TALNOZOLib { }
namespace TALNOZOExtras { }
namespace TALNOZOHelpers { }
namespace TALNOZOCorePlugin { }
namespace CalroRex.Base { }
