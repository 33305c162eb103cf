// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// the view model of the start-up splash screen (title, subtitle, status, copyright, logo).
using System;

namespace DevExpress.Mvvm {
    public class DXSplashScreenViewModel : ViewModelBase {
        public string Title {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string Subtitle {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string Status {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string Copyright {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public Uri Logo {
            get { return GetValue<Uri>(); }
            set { SetValue(value); }
        }
    }
}
