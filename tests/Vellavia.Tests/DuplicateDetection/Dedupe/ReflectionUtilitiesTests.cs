/*
 * Tests two reflection helpers: TypeConverter.ChangeType reading an enum from a string, and
 * ImplicitTypeConverter.GetImplicitConversion looking for an implicit conversion between interface
 * types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Vellavia.Utilities.Reflection;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Dedupe
{
    public class ReflectionUtilitiesTests
    {
        [Theory]
        [InlineData("Tuesday", DayOfWeek.Tuesday)]
        [InlineData("5", DayOfWeek.Friday)]
        [InlineData("s", DayOfWeek.Sunday)]
        public void TypeConverterReadsAnEnumByNameNumberOrInitial(string value, DayOfWeek expected)
        {
            // The cases read an enum by name, by number ("5" gives Friday) or by a lower-case
            // initial ("s" gives Sunday).
            Assert.Equal(expected, TypeConverter.ChangeType<DayOfWeek>(value));
        }

        [Theory]
        [InlineData(typeof(IList<string>), typeof(IEnumerable), true)]
        [InlineData(typeof(IEnumerable), typeof(IList), false)]
        public void AnInterfaceConvertsImplicitlyToTheInterfacesItExtends(Type from, Type to, bool converts)
        {
            // A non-null result means a conversion exists: IList<string> reaches IEnumerable
            // through the interfaces it extends, but IEnumerable does not reach the narrower
            // IList.
            Assert.Equal(converts, ImplicitTypeConverter.GetImplicitConversion(from, to, false, null) != null);
        }
    }
}
