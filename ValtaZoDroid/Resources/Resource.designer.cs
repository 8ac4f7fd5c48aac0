// Resource ids of the files under Resources (Xamarin.Android keeps this generated file in git).
namespace ValtaZo.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int backBtn = 0x7f020000;
            public const int blackBtn = 0x7f020001;
            public const int cficnLogo = 0x7f020002;
            public const int grayBtn = 0x7f020003;
            public const int Icon = 0x7f020004;
            public const int logo72img = 0x7f020005;
            public const int settingBtn = 0x7f020006;
            public const int xinfeng = 0x7f020007;
        }

        public partial class Raw
        {
            public const int bllclick = 0x7f030000;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f040000;
        }
    }
}
