/*
 * Contract for measuring text at a width and font size, with the font name defaulting to null.
 */
namespace LearnAzure204
{
    public interface ITextMeter
    {
        double MeasureTextSize(string text, double width, double fontSize, string fontName = null);
    }
}
