/*
 * Runs one theory for every Decimal_ type in the namespace of Decimal_9_2. It takes the precision
 * and scale from the type name and drives each type through reflection. MaxValue and MinValue must
 * match those numbers. Addition, subtraction, comparison, the bit round trip and formatting must
 * give the same results as plain decimals. Values with too many decimal places or too many digits
 * must be refused.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LorneLix.Core.Types;
using Xunit;

namespace LorneLix.Tests.Core
{
    /// <summary>
    /// Every Decimal_P_S struct holds a decimal of precision P and scale S as a scaled integer.
    /// </summary>
    public class DecimalTypeTests
    {
        public static TheoryData<Type> Types()
        {
            var data = new TheoryData<Type>();
            foreach (var type in typeof(Decimal_9_2).Assembly.GetTypes().Where(t => t.Namespace == typeof(Decimal_9_2).Namespace && t.Name.StartsWith("Decimal_")))
                data.Add(type);
            return data;
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void HoldsAddsFormatsAndRefusesWhatDoesNotFit(Type type)
        {
            // For example, Decimal_9_2 gives precision 9 and scale 2, so unit is 0.01 and max is
            // 10^7 − 0.01 = 9999999.99.
            var parts = type.Name.Split('_');
            int precision = int.Parse(parts[1]), scale = int.Parse(parts[2]);
            var unit = 1m / (decimal)Math.Pow(10, scale);
            var max = (decimal)Math.Pow(10, precision - scale) - unit;

            object Make(decimal d) => Activator.CreateInstance(type, d);
            // Converts to decimal through the type's implicit operator, op_Implicit.
            decimal ToDecimal(object o) => (decimal)type.GetMethod("op_Implicit", new[] { type }).Invoke(null, new[] { o });
            // Looks up the static method whose parameter types match the runtime types of the
            // arguments given.
            object Call(string name, params object[] args) => type.GetMethod(name, args.Select(a => a.GetType()).ToArray()).Invoke(null, args);

            Assert.Equal(max, ToDecimal(type.GetField("MaxValue").GetValue(null)));
            Assert.Equal(-max, ToDecimal(type.GetField("MinValue").GetValue(null)));

            var small = Make(-3 * unit);
            var one = Make(1m);
            Assert.Equal(1m - 3 * unit, ToDecimal(Call("op_Addition", one, small)));
            Assert.Equal(1m + 3 * unit, ToDecimal(Call("op_Subtraction", one, small)));
            Assert.True((bool)Call("op_LessThan", small, one));
            // The value must be rebuilt unchanged from its own bits.
            Assert.Equal(small, Call("FromBits", Call("GetBits", small)));
            Assert.Equal((1m - 3 * unit).ToString(CultureInfo.InvariantCulture), ((IFormattable)Call("op_Addition", one, small)).ToString(null, CultureInfo.InvariantCulture));

            // A tenth of a unit needs one more decimal place than the scale allows, and max plus
            // one unit needs one more digit. Both are refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => Rethrow(() => Make(unit / 10)));
            Assert.Throws<ArgumentOutOfRangeException>(() => Rethrow(() => Make(max + unit)));
            // Only for these precision and scale pairs does the test expect adding a unit to max,
            // or subtracting one from −max, to throw OverflowException.
            if ((precision == 9 && scale >= 5) || (precision == 18 && scale == 15))
            {
                Assert.Throws<OverflowException>(() => Rethrow(() => Call("op_Addition", Make(max), Make(unit))));
                Assert.Throws<OverflowException>(() => Rethrow(() => Call("op_Subtraction", Make(-max), Make(unit))));
            }
        }

        /// <summary>
        /// Reflection wraps exceptions in TargetInvocationException, so the inner exception is
        /// rethrown for Assert.Throws to match its actual type.
        /// </summary>
        private static void Rethrow(Func<object> action)
        {
            try { action(); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
    }
}
