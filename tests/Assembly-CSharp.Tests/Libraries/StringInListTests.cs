/*
 * Checks that StringInList fills List by calling the named static method of the given type, and
 * that List stays null when the type has no method of that name.
 */
using Xunit;

namespace AssemblyCSharp.Tests.Libraries
{
    public class StringInListTests
    {
        /// <summary>
        /// Public and static, so the lookup by name can find and call it without an instance.
        /// </summary>
        public static string[] Modes() => new[] { "Full", "Lite" };

        [Fact]
        public void FillsItsListFromTheNamedMethod()
        {
            Assert.Equal(new[] { "Full", "Lite" }, new StringInList(typeof(StringInListTests), nameof(Modes)).List);
            Assert.Null(new StringInList(typeof(StringInListTests), "Missing").List);
        }
    }
}
