/*
 * Runs a NumericWithLabel through each case its Validate and ToDecimal handle: a comma decimal, an
 * empty required value, a value outside Min and Max, text that is not a number, and a hidden
 * field.
 */
using System;
using _jalroVo.Custom;
using _jalroVo.Droid;
using Android.App;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Testo = _jalroVo.Properties.Testo;

namespace jalroVo.Tests
{
    // The numeric fields of the vineyard forms: their check and their value.
    [Collection("app")]
    public class ControlsTests
    {
        [Fact]
        public void NumericWithLabelChecksItsValueAndRange()
        {
            // The head is launched only when no application exists yet, so a platform that an
            // earlier test in the collection started is reused.
            if (HeadlessPlatform.Application == null)
                Launcher.Start(typeof(MainActivity).Assembly);
            HeadlessPlatform.Run(() =>
            {
                var campo = new NumericWithLabel { Title = "Pendenza", Min = 0, Max = 100 };

                campo.Text = "45,5";
                campo.Validate();
                Assert.Equal(45.5m, campo.ToDecimal());

                campo.Text = "";
                Assert.Null(campo.ToDecimal());
                // Empty text is refused while Required keeps its default, and the message puts the
                // Title in place of the {0} placeholder.
                Assert.Equal(Testo.inserire_un_valore.Replace("{0}", "Pendenza"), Assert.Throws<Exception>(campo.Validate).Message);
                campo.Required = false;
                campo.Validate();

                campo.Text = "150";
                Assert.Equal(string.Format(Testo.inserire_un_valore_tra, "Pendenza", 0m, 100m), Assert.Throws<Exception>(campo.Validate).Message);

                campo.Text = "abc";
                Assert.Equal(Testo.errore_valore_non_valido, Assert.Throws<Exception>(campo.Validate).Message);

                // A hidden field passes the check and reads as null, even though its text is still
                // "abc".
                campo.IsVisible = false;
                campo.Validate();
                Assert.Null(campo.ToDecimal());
            });
        }
    }
}
