// Stand-in for Mono.Android's Android.Text and Android.Util: text change arguments, input types, units, display metrics,
// the attribute set a layout passes to a view.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        NumberFlagDecimal = 0x2000,
        TextVariationUri = 0x10,
        TextVariationPassword = 0x80
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Starts at density 1, 160 dpi and 720 by 1280 pixels. A new Android DisplayMetrics has
        /// every field zero until something fills it.
        /// </summary>
        public float Density { get; set; } = 1f;

        public float ScaledDensity { get; set; } = 1f;

        public int DensityDpi { get; set; } = 160;

        public int WidthPixels { get; set; } = 720;

        public int HeightPixels { get; set; } = 1280;
    }

    public interface IAttributeSet
    {
        int AttributeCount { get; }

        string GetAttributeName(int index);

        string GetAttributeValue(int index);

        string GetAttributeValue(string namespaceUri, string name);
    }
}
