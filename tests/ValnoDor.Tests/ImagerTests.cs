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

            // The slow method on 16x12 GB and GR frames: blue = 10, red = 30, green = 20
            foreach( var (format, blueX, blueY) in new[] { ( PixelDataFormat.GB, 1, 0 ), ( PixelDataFormat.GR, 0, 1 ) } ) {
                frame = new byte[ 16 * 12 ];
                for( var y = 0; y < 12; y++ ) {
                    for( var x = 0; x < 16; x++ ) {
                        frame[ y * 16 + x ] = ( byte )( x % 2 == blueX && y % 2 == blueY ? 10 : x % 2 != blueX && y % 2 != blueY ? 30 : 20 );
                    } }
                rgb = new PixelDataConverter( 16, 12, 8, 4 ).ConvertToRgbSlow( frame, format );
                for( var i = 0; i < rgb.Length; i += 3 ) {
                    Assert.Equal( new byte [] { 30, 20, 10 }, new [] { rgb[ i ], rgb[ i + 1 ], rgb[ i + 2 ] } );
                } }

            // Rows of one value each (100, 0, 50, 10, ...): no change along a row, so green is interpolated along it
            var rows = new byte[] { 100, 0, 50, 10 };
            for( var i = 0; i < frame.Length; i++ ) {
                frame[ i ] = rows[ i / 16 % 4 ];
            }
            rgb = new PixelDataConverter( 16, 12, 8, 4 ).ConvertToRgbSlow( frame, PixelDataFormat.BG );
            for( var i = 0; i < rgb.Length; i += 3 ) {
                Assert.Equal( rows[ ( i / 24 + 4 ) % 4 ], rgb[ i + 1 ] );
            }
        }
    }
}
