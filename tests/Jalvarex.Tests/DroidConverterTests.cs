using System.Globalization;
using System.Threading;
using Jalvarex.Droid.Lib.MvxUi.Converters;
using Jalvarex.Lib.Models.Bindings;
using Xunit;

namespace Jalvarex.Tests
{
    // The converter that puts a form's errors under their fields (Error ModelState.Errors, Converter=ModelStateErrorToString).
    public class DroidConverterTests
    {
        [Fact]
        public void ModelStateErrorToStringShowsTheMessagesOfItsFieldOnly()
        {
            var model = new ModelState(CancellationToken.None);
            model.AddModelError("Email", "bad");
            model.AddModelError("Email", "worse");
            var converter = new ModelStateErrorToStringConverter();
            Assert.Equal("bad\nworse", converter.Convert(model.Errors, typeof(string), "Email", CultureInfo.InvariantCulture));
            Assert.Null(converter.Convert(model.Errors, typeof(string), "Password", CultureInfo.InvariantCulture));
        }
    }
}
