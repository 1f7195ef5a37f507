// Stand-in for the framework's common library (MELDADEX.APP.Common): the module descriptor, encoders,
// formula enums and the framework's shared texts.
using System;
using System.Reflection;

namespace MELDADEX.APP.Common
{
    public class ModuleDescriptor
    {
        public ModuleDescriptor(int number, string title, Version version)
        {
            Number = number;
            Title = title;
            Version = version;
        }

        public int Number { get; private set; }
        public string Title { get; private set; }
        public Version Version { get; private set; }
    }

    /// <summary>Bit n of a value is 1 &lt;&lt; n.</summary>
    public static class BitEncoder
    {
        public static int Set(int value, int bit, bool on)
        {
            return on ? value | (1 << bit) : value & ~(1 << bit);
        }

        public static bool Get(int value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }
    }

    public static class ObjectEncoder
    {
        private static readonly MethodInfo Copy =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>A copy of a record's fields.</summary>
        public static object Clone(object value)
        {
            return value == null ? null : Copy.Invoke(value, null);
        }
    }

    public static class ConvertExt
    {
        public static T ObjectToClass<T>(object value) where T : class
        {
            return (T)value;
        }
    }

    public enum rrFormulaRounding { FC_ROUND_DEFAULT, FC_ROUND_UP, FC_ROUND_DOWN, FC_ROUND_RHK }

    public enum rrFormulaOperator { FO_NONE, FO_PLUS, FO_MINUS, FO_MULTIPLY, FO_DIVIDE }

    public static class ResAppText
    {
        public static string ValueDuplicate(string field)
        {
            return string.Format("The value of {0} is already in use.", field);
        }
    }
}
