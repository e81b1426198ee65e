/*
 * Turns an enum value into display text by reflection, preferring a TextAttribute on the matching
 * field.
 */
namespace DrabeRia.JSON
{
    using System;
    using System.Reflection;

    public static class EnumExtender
    {
        /// <summary>
        ///     The value's [Text], else its name.
        /// </summary>
        public static string ToText(Enum value)
        {
            string name = value.ToString();
            // An undefined value such as 7 finds no field, so "7" is returned.
            FieldInfo field = value.GetType().GetField(name);
            TextAttribute text = field == null ? null : field.GetCustomAttribute<TextAttribute>();
            return text == null ? name : text.Text;
        }
    }
}
