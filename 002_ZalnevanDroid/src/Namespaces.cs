// Namespaces that files import and that hold nothing yet.
namespace Zalnevan.Services { }
namespace Zalnevan.Core.Services { }
namespace Zalnevan.Droid.Activities { }
namespace Zalnevan.Droid.App { }
namespace Zalnevan.Droid.Translators { }
namespace Zalnevan.Droid.Fragments.Modals.ProfilePicture { }
namespace Zalnevan.Droid.Resources.Strings.Tabs { }
