namespace DrabeRia.JSON
{
    using System;

    /// <summary>
    ///     The text an enum value stands for in reports.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TextAttribute : Attribute
    {
        public TextAttribute(string text)
        {
            this.Text = text;
        }

        public string Text { get; private set; }
    }
}
