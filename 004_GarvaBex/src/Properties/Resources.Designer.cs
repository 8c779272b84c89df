//------------------------------------------------------------------------------
// Strongly typed access to Properties/Resources.resx (in the form of the class ResXFileCodeGenerator writes).
// The images are placeholders: a grey square for button images (Resources/button.png), a transparent one for the rest (Resources/blank.png).
//------------------------------------------------------------------------------

namespace GarvaBex.Properties {
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GarvaBex.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap _0_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_0_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _10_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_10_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_0 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_0", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_1 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_1", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_10 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_10", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_11 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_11", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_12 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_12", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_13 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_13", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_14 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_14", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_15 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_15", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_16 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_16", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_17 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_17", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_18 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_18", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_19 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_19", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_20 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_20", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_21 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_21", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_22 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_22", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_23 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_23", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_3 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_3", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_4 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_4", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_5 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_5", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_6 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_6", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_7 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_7", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_8 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_8", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _112_114_9 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_112_114_9", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _11_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_11_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _12_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_12_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _13_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_13_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _14_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_14_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _15_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_15_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _16_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_16_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _17_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_17_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _18_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_18_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _19_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_19_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _1_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_1_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _20_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_20_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _21_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_21_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _22_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_22_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _23_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_23_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _2_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_2_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _3_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_3_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _4_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_4_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _5_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_5_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _6_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_6_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _7_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_7_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _8_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_8_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap _9_2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_9_2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap CAN2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("CAN2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap circle_green {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("circle_green", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap circle_grey {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("circle_grey", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap circle_grey_dark {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("circle_grey_dark", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap circle_red {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("circle_red", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap circle_yellow {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("circle_yellow", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap debug {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("debug", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap En {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("En", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ft_lock {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ft_lock", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ft_r_ {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ft_r_", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ft_rw {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ft_rw", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Manual2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Manual2", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap NewNews {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("NewNews", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap NoNews {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("NoNews", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Off {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Off", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap On {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("On", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Read {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Read", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Ru {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Ru", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Save3 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Save3", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap SaveBinOrange {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("SaveBinOrange", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Settings {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Settings", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap TabAlgorithmix {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("TabAlgorithmix", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap TabCalculator {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("TabCalculator", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap TabCommon {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("TabCommon", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap TabDrivingStyle {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("TabDrivingStyle", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap TabGeofences {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("TabGeofences", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap TabInOuts {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("TabInOuts", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap TabMain {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("TabMain", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap TabNetworks {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("TabNetworks", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap TabState {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("TabState", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap TabTransportMonitoring {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("TabTransportMonitoring", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap TabUpdate {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("TabUpdate", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap time_sync {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("time_sync", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Write {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Write", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap Write_disabled {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Write_disabled", resourceCulture)));
            }
        }

        internal static string CancelEn {
            get {
                return ResourceManager.GetString("CancelEn", resourceCulture);
            }
        }

        internal static string CancelRu {
            get {
                return ResourceManager.GetString("CancelRu", resourceCulture);
            }
        }

        internal static string notConfigFoundEn {
            get {
                return ResourceManager.GetString("notConfigFoundEn", resourceCulture);
            }
        }

        internal static string notConfigFoundRu {
            get {
                return ResourceManager.GetString("notConfigFoundRu", resourceCulture);
            }
        }
    }
}
