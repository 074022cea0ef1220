/*
 * Gives generic code a numeric type's MinValue, MaxValue and Parse(string, NumberStyles) through
 * reflection, run once per closed type in the static constructor. The Parse lookup is compiled
 * into a delegate, so later calls skip reflection.
 */
using System;
using System.Linq.Expressions;
using System.Globalization;
using System.Reflection;

namespace Util
{
    public static class NumericInfo<T>
    {
        private static readonly Func<string, NumberStyles, T> _parseDelegate;

        static NumericInfo()
        {
            var type = typeof(T);

            // GetValueを使用してフィールドから値を取得するには、フィールドが静的である必要があります
            // まぁインスタンスを作らずに使用ができるという理解
            var minField = type.GetField(nameof(MinValue), BindingFlags.Public | BindingFlags.Static);
            var maxField = type.GetField(nameof(MaxValue), BindingFlags.Public | BindingFlags.Static);
            // If T has no public static MinValue or MaxValue field, GetField returns null and this
            // line throws, which surfaces as TypeInitializationException on first use of
            // NumericInfo<T>.
            MinValue = (T)minField.GetValue(null);
            MaxValue = (T)maxField.GetValue(null);

            // 以下はParse処理の実装。要はいくつかの指定可能なパラメータを渡して、T Parse(string input, NumberStyles style)が書けるようにする処理
            var methodInfo = type.GetMethod("Parse", new []{ typeof(string), typeof(NumberStyles) });
            var inputParam = Expression.Parameter(typeof(string), "input");
            var styleParam = Expression.Parameter(typeof(NumberStyles), "style");
            // The compiled lambda calls T.Parse(input, style) directly, so
            // NumericInfo<int>.Parse("ff", NumberStyles.HexNumber) returns 255.
            _parseDelegate =
                Expression
                  .Lambda<Func<string, NumberStyles, T>>(Expression.Call(methodInfo, inputParam, styleParam), inputParam, styleParam)
                  .Compile();
        }

        public static T MinValue { get; }
        public static T MaxValue { get; }

        // 以下はParse処理の実装。要はいくつかの指定可能なパラメータを渡して、T Parse(string input, NumberStyles style)が書けるようにする処理
        public static T Parse(string value, NumberStyles style) => _parseDelegate(value, style);
    }
}
