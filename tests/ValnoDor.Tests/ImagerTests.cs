using ValnoDor.Imaging;
using Xunit;

namespace ValnoDor.Tests {
    // Imager holds WPF BitmapFrames, which Mono cannot load; its ConvertFrames hands each frame to this converter.
    public class ImagerTests {
        [Fact]
        public void ConvertToRgb_TurnsBggrBayerIntoRgb() {
            // 8x6 BG Bayer frame: blue = 10 on even rows and columns, red = 30 on odd ones, green = 20 elsewhere
            var frame = new byte[ 8 * 6 ];
            for( var y = 0; y < 6; y++ ) {
                for( var x = 0; x < 8; x++ ) {
                    frame[ y * 8 + x ] = ( byte )( x % 2 == 0 && y % 2 == 0 ? 10 : x % 2 == 1 && y % 2 == 1 ? 30 : 20 );
                } }

            var rgb = new PixelDataConverter( 8, 6, 4, 2 ).ConvertToRgb( frame, PixelDataFormat.BG );

            Assert.Equal( 4 * 2 * 3, rgb.Length );
            for( var i = 0; i < rgb.Length; i += 3 ) {
                Assert.Equal( new byte [] { 30, 20, 10 }, new [] { rgb[ i ], rgb[ i + 1 ], rgb[ i + 2 ] } );
            }
        }
    }
}
