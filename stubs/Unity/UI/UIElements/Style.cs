// Stand-in for UnityEngine.UIElements inline style values (engine stand-in, not Unity; values are kept, not laid out).

namespace UnityEngine
{
    /// <summary>
    /// Only Normal and Bold are defined; Unity also has Italic and BoldAndItalic.
    /// </summary>
    public enum FontStyle { Normal, Bold }

    /// <summary>
    /// Only MiddleCenter is defined, as member 0; Unity defines nine anchors, where MiddleCenter is
    /// not the first.
    /// </summary>
    public enum TextAnchor { MiddleCenter }
}

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum Position { Relative, Absolute }
    public enum Align { Center, Stretch }
    public enum Justify { Center }
    public enum WhiteSpace { Normal }
    public enum LengthUnit { Pixel, Percent }

    public struct Length
    {
        public Length(float value, LengthUnit unit = LengthUnit.Pixel)
        {
            this.value = value;
            this.unit = unit;
        }

        public float value { get; }
        public LengthUnit unit { get; }

        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static implicit operator Length(float value) => new Length(value);
    }

    /// <summary>
    /// Only a value is held here; unlike Unity's style types, there is no StyleKeyword, so Auto,
    /// Initial or None cannot be set.
    /// </summary>
    public struct StyleLength
    {
        public StyleLength(Length v) => value = v;

        public Length value { get; }

        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
    }

    public struct StyleFloat
    {
        public StyleFloat(float v) => value = v;

        public float value { get; }

        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
    }

    public struct StyleColor
    {
        public StyleColor(Color v) => value = v;

        public Color value { get; }

        public static implicit operator StyleColor(Color v) => new StyleColor(v);
    }

    public struct StyleEnum<T> where T : struct
    {
        public StyleEnum(T v) => value = v;

        public T value { get; }

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
    }

    public struct StyleBackground
    {
        public StyleBackground(Texture2D v) => texture = v;

        public Texture2D texture { get; }
    }

    /// <summary>An element's inline style (IStyle in Unity): only the properties the game sets.</summary>
    public sealed class InlineStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<Position> position { get; set; }
        public StyleEnum<Align> alignItems { get; set; }
        public StyleEnum<Justify> justifyContent { get; set; }
        public StyleEnum<WhiteSpace> whiteSpace { get; set; }
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        public StyleEnum<TextAnchor> unityTextAlign { get; set; }
        public StyleFloat flexGrow { get; set; }
        public StyleLength left { get; set; }
        public StyleLength top { get; set; }
        public StyleLength right { get; set; }
        public StyleLength bottom { get; set; }
        public StyleLength width { get; set; }
        public StyleLength height { get; set; }
        public StyleLength maxWidth { get; set; }
        public StyleLength fontSize { get; set; }
        public StyleLength paddingLeft { get; set; }
        public StyleLength paddingRight { get; set; }
        public StyleLength paddingTop { get; set; }
        public StyleLength paddingBottom { get; set; }
        public StyleLength marginLeft { get; set; }
        public StyleLength marginRight { get; set; }
        public StyleLength marginTop { get; set; }
        public StyleLength marginBottom { get; set; }
        public StyleLength borderTopLeftRadius { get; set; }
        public StyleLength borderTopRightRadius { get; set; }
        public StyleLength borderBottomLeftRadius { get; set; }
        public StyleLength borderBottomRightRadius { get; set; }
        public StyleFloat borderTopWidth { get; set; }
        public StyleFloat borderBottomWidth { get; set; }
        public StyleFloat borderLeftWidth { get; set; }
        public StyleFloat borderRightWidth { get; set; }
        public StyleColor color { get; set; }
        public StyleColor backgroundColor { get; set; }
        public StyleColor borderTopColor { get; set; }
        public StyleColor borderBottomColor { get; set; }
        public StyleColor borderLeftColor { get; set; }
        public StyleColor borderRightColor { get; set; }
        public StyleBackground backgroundImage { get; set; }
    }
}
