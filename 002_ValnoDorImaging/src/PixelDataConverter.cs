/*
 * Demosaics one frame of 8-bit Bayer samples (SourceWidth × SourceHeight, one byte each) into
 * 24-bit colour and crops it, centred, to TargetWidth × TargetHeight. _setColorOffsets turns a
 * PixelDataFormat into the first column and row of each colour's sites, which drive the sampling
 * loops. ConvertToRgb averages neighbours at each site. ConvertToRgbSlow runs gradient-guided
 * passes, green first, then red and blue, which read the green written before. ConvertToBgrOld
 * averages for the BG layout in parallel tasks and returns the uncropped image in B,G,R order.
 */
using System.Linq;

namespace ValnoDor.Imaging {
    // See: http://tech.equinux.com/wp-content/uploads/2013/10/Bayer_Interpolation_v2.pdf
    public class PixelDataConverter {
        /// <summary>
        /// Their ratio, 24 / 8 = 3, is the number of output bytes per input sample used to size the
        /// buffers.
        /// </summary>
        public int              BPPSource  => 8;
        public int              BPPTarget  => 24;

        public readonly int     SourceWidth  = 816;
        public readonly int     SourceHeight = 410;

        public readonly int     TargetWidth  = 800;
        public readonly int     TargetHeight = 400;

        /// <summary>
        /// The constructor recomputes this from TargetWidth as Imager does: 2400 bytes for a width
        /// of 800.
        /// </summary>
        public readonly int     Stride       = 2400;

        // #########################################################################################
        public PixelDataConverter( int sourceWidth = 816, int sourceHeight = 410, int targetWidth = 800, int targetHeight = 400 ) {
            SourceWidth  = sourceWidth;
            SourceHeight = sourceHeight;

            TargetWidth  = targetWidth;
            TargetHeight = targetHeight;

            // Taken from DirectShow documentation:
            //
            // The stride equals the image width in bytes padded to a round number (rounding is against ceiling, so 515 would be 516). 
            // Note the stride is always a multiple of 4, as the allocated buffer sizes are always multiples of 4.
            //
            // So:
            // padding = ((width * bpp + bpp - 1) & ~(bpp - 1))
            //
            // See: https://www.gamedev.net/forums/topic/629599-c-how-to-cope-with-stride-when-working-with-hi-res-framebuffer-pixels/
            Stride   = (( TargetWidth * BPPTarget + BPPTarget - 1 ) & ~( BPPTarget - 1 )) / 8;
        }

        // #########################################################################################
        public byte[] ConvertToRgb( byte[] data, PixelDataFormat format ) {
            // One byte per colour for every source pixel: 816 × 410 × 3 = 1,003,680 bytes by
            // default. Pixels the loops do not reach stay 0, and the crop below removes them.
            var res = new byte[ SourceWidth * SourceHeight * BPPTarget / BPPSource ];

            // For BG, given as column and row: blue sites begin at (0,0), red at (1,1), and the
            // two green sets at (0,1) and (1,0).
            _setColorOffsets( format,
                out var blueColumnStart, out var blueRowStart,
                out var redColumnStart, out var redRowStart,
                out var greenColumnStart1, out var greenRowStart1,
                out var greenColumnStart2, out var greenRowStart2
            );

            // Accessing bytes as bytes (not as ints) because bitmap actually is in little-endian
            // order where R, G and B components are stored as B,G,R

            // Cannot perform healthy interpolation on the very edges of the picture
            // so we need to interpolate the picture region and trim borders at final step
            //
            // Processing picture edges (for example bottom edge):
            //
            // RB    B[R][B][R][B][R][B][R][B]R
            // GG to    [G]R G R G R G R[G]   
            // RB        [R][B][R][B][R][B] 
            // GG        [G]R G R G R G R[G]
            // RB        [R][B][R][B][R][B]
            // GG        [G]R G R G R G R[G]

            // Blue pixels
            for( var x = blueColumnStart + 2; x < SourceWidth - 1; x += 2 ) {
                // Starting two past the first site and stopping before the last column and row
                // keeps every x ± 1 and y ± 1 read inside the frame. With BG the first blue site
                // handled is (2,2).
                for( var y = blueRowStart + 2; y < SourceHeight - 1; y += 2 ) {
                    var i0 = x + ( y     * SourceWidth );
                    var i1 = x + (( y-1 ) * SourceWidth );
                    var i2 = x + (( y+1 ) * SourceWidth );

                    var j = 3 * i0;

                    // Output order is R,G,B. At a blue site, red is the mean of the four diagonal
                    // samples and green the mean of the four orthogonal ones. Four bytes sum to at
                    // most 1020, so the quotient fits a byte.
                    res[ j + 0 ] = ( byte )( ( data[ i1 - 1 ] + data[ i1 + 1 ] + data[ i2 - 1 ] + data[ i2 + 1 ] ) / 4);
                    res[ j + 1 ] = ( byte )( ( data[ i1     ] + data[ i2     ] + data[ i0 - 1 ] + data[ i0 + 1 ] ) / 4);
                    res[ j + 2 ] = data[ i0 ];
                } }

            // Red pixels
            for( var x = redColumnStart + 2; x < SourceWidth - 1; x += 2 ) {
                // Mirror of the blue loop: the sample is red, the diagonals give blue and the
                // orthogonal neighbours give green. With BG the first red site handled is (3,3).
                for( var y = redRowStart + 2; y < SourceHeight - 1; y += 2 ) {
                    var i0 = x + ( y     * SourceWidth );
                    var i1 = x + (( y-1 ) * SourceWidth );
                    var i2 = x + (( y+1 ) * SourceWidth );

                    var j = 3 * i0;
                    
                    res[ j + 0 ] = data[ i0 ];
                    res[ j + 1 ] = ( byte )( ( data[ i1     ] + data[ i2     ] + data[ i0 - 1 ] + data[ i0 + 1 ] ) / 4);
                    res[ j + 2 ] = ( byte )( ( data[ i1 - 1 ] + data[ i1 + 1 ] + data[ i2 - 1 ] + data[ i2 + 1 ] ) / 4);
                } }

            // Green pixels (red pixel in row)
            for( var x = greenColumnStart1 + 1; x < SourceWidth - 1; x += 2 ) {
                // The +1 moves to the next site of the other parity in both directions. With BG
                // this starts at (1,2), a green site between blue ones in its row, whose upper and
                // lower neighbours are red.
                for( var y = greenRowStart1 + 1; y < SourceHeight - 1; y += 2 ) {
                    var i0 = x + ( y     * SourceWidth );

                    var j = 3 * i0;

                    // Red comes from the two vertical neighbours and blue from the two horizontal
                    // ones. Two bytes halved always fit a byte.
                    res[ j + 0 ] = ( byte )(( data[ x + ((y+1) * SourceWidth) ] + data[ x + ((y-1) * SourceWidth) ] ) / 2 );
                    res[ j + 1 ] = data[ i0 ];
                    res[ j + 2 ] = ( byte )(( data[ i0 - 1 ] + data[ i0 + 1 ] ) / 2 );
                } }

            // Green pixels (blue pixel in row)
            for( var x = greenColumnStart2 + 1; x < SourceWidth - 1; x += 2 ) {
                // With BG this starts at (2,1), a green site between red ones in its row. So red
                // comes from the horizontal neighbours and blue from the vertical ones.
                for( var y = greenRowStart2 + 1; y < SourceHeight - 1; y += 2 ) {
                    var i0 = x + ( y     * SourceWidth );

                    var j = 3 * i0;

                    res[ j + 0 ] = ( byte )(( data[ i0 + 1 ] + data[ i0 - 1 ] ) / 2 );
                    res[ j + 1 ] = data[ i0 ];
                    res[ j + 2 ] = ( byte )(( data[ x + ((y+1) * SourceWidth) ] + data[ x + ((y-1) * SourceWidth) ] ) / 2 );
                } }

            // Trim to target dimensions
            var data3 = new byte[ TargetWidth * TargetHeight * 3 ];
            
            // Half the surplus is cut from each side. With defaults, xTrim = (816 − 800) / 2 = 8
            // and yTrim = (410 − 400) / 2 = 5, so rows 5 to 404 and columns 8 to 807 are kept, all
            // inside the interpolated area. Target dimensions larger than the source make these
            // offsets negative.
            var xTrim = ( SourceWidth - TargetWidth ) / 2;
            var yTrim = ( SourceHeight - TargetHeight ) / 2;

            for( var i = 0; i < TargetHeight; i++ ) {
                // Each target row is one contiguous run of TargetWidth × 3 bytes from source row i
                // + yTrim, starting at column xTrim.
                System.Array.Copy( res, ( ( i + yTrim ) * SourceWidth + xTrim ) * 3, data3, i * TargetWidth * 3, TargetWidth * 3 );
            }

            res = null;

            return data3;
        }

        // -----------------------------------------------------------------------------------------
        public unsafe byte[] ConvertToBgrOld( byte[] rawData ) {
            // Takes the BG layout, with blue at even column and even row, and writes B,G,R order.
            // It does no crop, so unreached border pixels stay 0.
            var res = new byte[ SourceWidth * SourceHeight * BPPTarget / BPPSource];

            // The four tasks write disjoint pixels (even/even, odd/odd, odd/even, even/odd), so
            // they fill the shared array together. Each task pins both arrays with fixed for
            // pointer access.
            var blueTask = System.Threading.Tasks.Task.Run( () => {
                fixed( byte * p = res, rawDataP = rawData ) {
                    for( var x = 2; x < SourceWidth - 1; x += 2 ) {
                        for( var y = 2; y < SourceHeight - 1; y += 2 ) {
                            var yMul   = y * SourceWidth;
                            var yMul1  = yMul - SourceWidth;
                            var yMul2  = yMul + SourceWidth;

                            var res0   = ( 3 * x ) + ( 3 * yMul );
                            var index0 = x + yMul1;
                            var index1 = x + yMul2;
                            var index2 = x + yMul;

                            // Red, averaged from the four diagonals, goes to byte 2 because this
                            // output is B,G,R.
                            p[ res0 + 2 ] = ( byte )( ( rawDataP[ index0 - 1 ] + rawDataP[ index0 + 1 ] + rawDataP[ index1 - 1 ] + rawDataP[ index1 + 1 ] ) / 4);
                            p[ res0 + 1 ] = ( byte )( ( rawDataP[ index0     ] + rawDataP[ index1 ]     + rawDataP[ index2 - 1 ] + rawDataP[ index2 + 1 ] ) / 4);
                            p[ res0 + 0 ] = rawDataP[ index2 ];
                        }
                    }
                }
            } );

            var redTask = System.Threading.Tasks.Task.Run( () => {
                fixed( byte* p = res, rawDataP = rawData ) {
                    for( var x = 1; x < SourceWidth - 1; x += 2 ) {
                        for( var y = 1; y < SourceHeight - 1; y += 2 ) {
                            var yMul   = y * SourceWidth;
                            var yMul1  = yMul - SourceWidth;
                            var yMul2  = yMul + SourceWidth;

                            var res0   = ( 3 * x ) + ( 3 * yMul );
                            var index0 = x + yMul1;
                            var index1 = x + yMul2;
                            var index2 = x + yMul;

                            p[ res0 + 2 ] = rawDataP[ index2 ];
                            p[ res0 + 1 ] = ( byte )( ( rawDataP[ index0 ] + rawDataP[ index1 ] + rawDataP[ index2 - 1 ] + rawDataP[ index2 + 1 ] ) / 4);
                            p[ res0 + 0 ] = ( byte )( ( rawDataP[ index0 - 1 ] + rawDataP[ index0 + 1 ] + rawDataP[ index1 - 1 ] + rawDataP[ index1 + 1 ] ) / 4);
                    }   }
                }
            } );

            var greenTask1 = System.Threading.Tasks.Task.Run( () => {
                // Green pixels (red pixel in row)
                fixed( byte* p = res, rawDataP = rawData ) {
                    for( var x = 1; x < SourceWidth - 1; x += 2 ) {
                        for( var y = 2; y < SourceHeight - 1; y += 2 ) {
                            var yMul   = y * SourceWidth;
                            var yMul1  = yMul - SourceWidth;
                            var yMul2  = yMul + SourceWidth;

                            var res0   = ( 3 * x ) + ( 3 * yMul );
                            var index2 = x + yMul;

                            p[ res0 + 2 ] = ( byte )(( rawDataP[ x + ( yMul2 ) ] + rawDataP[ x + ( yMul1 ) ] ) / 2);
                            p[ res0 + 1 ] = rawDataP[ index2 ];
                            p[ res0 + 0 ] = ( byte )(( rawDataP[ index2 - 1 ] + rawDataP[ index2 + 1 ] ) / 2);
                    }   }
                }
            } );

            var greenTask2 = System.Threading.Tasks.Task.Run( () => {
                fixed( byte* p = res, rawDataP = rawData ) {
                    // Green pixels (blue pixel in row)
                    for( var x = 2; x < SourceWidth - 1; x += 2 ) {
                        for( var y = 1; y < SourceHeight - 1; y += 2 ) {
                            var yMul   = y * SourceWidth;

                            var res0   = ( 3 * x ) + ( 3 * yMul );
                            var index2 = x + yMul;

                            p[ res0 + 0 ] = ( byte )(( rawDataP[ x + (( y+1 ) * SourceWidth) ] + rawDataP[ x + (( y-1 ) * SourceWidth) ] ) / 2 );
                            p[ res0 + 1 ] = rawDataP[ index2 ];
                            p[ res0 + 2 ] = ( byte )(( rawDataP[ index2 - 1 ] + rawDataP[ index2 + 1 ] ) / 2 );
                        }
                    }
                }
            } );

            // All tasks must finish before res is returned; otherwise the caller could see partly
            // filled pixels.
            System.Threading.Tasks.Task.WaitAll( blueTask, redTask, greenTask1, greenTask2 );

            return res;
        }

        // -----------------------------------------------------------------------------------------
        public unsafe byte[] ConvertToRgbSlow( byte[] rawData, PixelDataFormat format ) {
            // Output order is R,G,B, since colorOffset 0 receives red and 2 receives blue below.
            var bPPRatio = BPPTarget / BPPSource;

            var data  = new byte[ SourceWidth * SourceHeight * bPPRatio ];
            var data3 = new byte[ TargetWidth * TargetHeight * bPPRatio ];

            // Determine color offsets based on the type of frame
            _setColorOffsets( format,
                out var blueColumnStart, out var blueRowStart,
                out var redColumnStart, out var redRowStart,
                out var greenColumnStart1, out var greenRowStart1,
                out var greenColumnStart2, out var greenRowStart2 
            );

            // Both green passes must run first. _interpolateRB_at_BR reads the green values they
            // write around and at each red and blue site.
            fixed( byte* ptrRes = data, ptrInData = rawData ) {
                _interpolateG_at_RB( redColumnStart, redRowStart, ptrRes, ptrInData );
                _interpolateG_at_RB( blueColumnStart, blueRowStart, ptrRes, ptrInData );
                
                // At blue sites this writes the red channel (offset 0). The next call, at red
                // sites, writes blue (offset 2).
                _interpolateRB_at_BR( blueColumnStart, blueRowStart, ptrRes, ptrInData, 0 ); // red offset
                _interpolateRB_at_BR( redColumnStart, redRowStart, ptrRes, ptrInData, 2 ); // blue offset
            }

            var xTrim = ( SourceWidth - TargetWidth ) / 2;
            var yTrim = ( SourceHeight - TargetHeight ) / 2;

            // Trim result to desired resolution
            for( var i = 0; i < TargetHeight; i++ ) {
                System.Array.Copy( data, (( i + yTrim ) * SourceWidth + xTrim) * bPPRatio, data3, i * TargetWidth * bPPRatio,
                    TargetWidth * bPPRatio );
            }

            return data3;
        }

        // #########################################################################################
        private static void _setColorOffsets( PixelDataFormat format,
            out int blueColumnStart,   out int blueRowStart,
            out int redColumnStart,    out int redRowStart,
            out int greenColumnStart1, out int greenRowStart1,
            out int greenColumnStart2, out int greenRowStart2 ) {
            
            // The out parameters give the column and row of each colour's first site in the 2x2
            // tile. This is the only layout information the conversions use.
            if( format == PixelDataFormat.GB ) {
                blueRowStart      = 0;
                blueColumnStart   = 1;

                redRowStart       = 1;
                redColumnStart    = 0;

                greenRowStart1    = 1;
                greenColumnStart1 = 1;
                
                greenColumnStart2 = 0;
                greenRowStart2    = 0;
            } else if( format == PixelDataFormat.RG ) {
                redRowStart       = 0;
                redColumnStart    = 0;
                
                greenColumnStart1 = 1;
                greenRowStart1    = 0;
                greenColumnStart2 = 0;
                greenRowStart2    = 1;
                
                blueRowStart      = 1;
                blueColumnStart   = 1;
            } else if( format == PixelDataFormat.GR ) {
                blueRowStart      = 1;
                blueColumnStart   = 0;
                
                redRowStart       = 0;
                redColumnStart    = 1;
                
                greenRowStart1    = 0;
                greenColumnStart1 = 0;
                
                greenColumnStart2 = 1;
                greenRowStart2    = 1;
            } else {
                // BG and any unlisted value end up here.
                blueColumnStart   = 0;
                blueRowStart      = 0;
                
                redColumnStart    = 1;
                redRowStart       = 1;
                
                greenColumnStart1 = 0;
                greenRowStart1    = 1;
                
                greenColumnStart2 = 1;
                greenRowStart2    = 0;
            }
        }

        // -----------------------------------------------------------------------------------------
        // Used by slow method.
        private unsafe void _interpolateG_at_RB( int columnStart, int rowStart, byte* res, byte* data ) {
            // Visits the red or blue sites starting at columnStart, rowStart and estimates green
            // there. It also copies the raw green sample of the left and upper neighbour into
            // their own green channel.
            var greenOffset        = 1;
            var rowSkipWidthPixels = 2 * SourceWidth;
            var rowSkipWidth3Pixels = 3 * SourceWidth;

            var sourceWidthMinusTwo = SourceWidth - 2;
            // The bounds, from rowStart + 2 to below SourceHeight − 2 (and likewise for columns),
            // keep the ±2 row and column reads inside the frame.
            for( var y = rowStart + 2; y < SourceHeight - 2; y += 2 ) {
                var rowOffset = y * SourceWidth;
                for( var x = columnStart + 2; x < sourceWidthMinusTwo; x += 2 ) {
                    var offset           = rowOffset + x;
                    var resultOffset     = 3 * offset + greenOffset;

                    // Bayer interpolation
                    var singlePixel      = ( int ) ( data[ offset ] );
                    // deltaX and deltaY are second differences of the site's own colour two pixels
                    // away, e.g. 100 − 2·110 + 120 = 0.
                    var singlePixelDelta = 2 * singlePixel;
                    var deltaX           = data[ offset - 2 ] - singlePixelDelta + data[ offset + 2 ];
                    var deltaY           = data[ offset - rowSkipWidthPixels ] - singlePixelDelta +
                                        data[ offset + rowSkipWidthPixels ];

                    var offsetMinusOne = offset - 1;
                    var leftPixel      = ( int ) ( data[ offsetMinusOne ] );
                    res[ resultOffset - 3 ] = data[ offsetMinusOne ];

                    var offsetMinusWidth = offset - SourceWidth;
                    var topPixel         = ( int ) ( data[ offsetMinusWidth ] );
                    res[ resultOffset - rowSkipWidth3Pixels ] = data[ offsetMinusWidth ];

                    var offsetPlusOne = offset + 1;
                    // rightPixel and bottomPixel hold the horizontal and vertical gradients, e.g.
                    // |deltaX| + |left − right|. The expression (d ^ (d >> 31)) − (d >> 31) is the
                    // absolute value of an int.
                    var rightPixel    =
                        ( deltaX ^ ( deltaX >> 31 ) ) - ( deltaX >> 31 ) + ( leftPixel > data[ offsetPlusOne ] ?
                            leftPixel - data[ offsetPlusOne ] : data[ offsetPlusOne ] - leftPixel );

                    var offsetPlusWidth = offset + SourceWidth;
                    var bottomPixel     =
                        ( deltaY ^ ( deltaY >> 31 ) ) - ( deltaY >> 31 ) + ( topPixel > data[ offsetPlusWidth ] ?
                            topPixel - data[ offsetPlusWidth ] : data[ offsetPlusWidth ] - topPixel );

                    var greenPixel = 0;
                    // Green follows the direction with the smaller gradient. Example: left 90,
                    // right 130, top 105, bottom 107 and deltaX = deltaY = 0 give gradients 40 and
                    // 2. So green = (105 + 107) / 2 = 106 from the vertical pair. Equal gradients
                    // average all four neighbours.
                    if( bottomPixel > rightPixel ) {
                        greenPixel = ( leftPixel + data[ offsetPlusOne ] ) / 2 - ( deltaX / 2 );
                    } else if( bottomPixel < rightPixel ) {
                        greenPixel = ( topPixel + data[ offsetPlusWidth ] ) / 2 - ( deltaY / 2 );
                    } else {
                        greenPixel = ( topPixel + data[ offsetPlusWidth ] + data[ offsetPlusOne ] + leftPixel ) / 4 -
                                    ( ( deltaX + deltaY ) / 4 );
                    }

                    // The second-difference correction can push the estimate outside 0..255, so it
                    // is clamped before storing.
                    res[ resultOffset ] = ( byte ) ( greenPixel > 255 ? 255 : greenPixel < 0 ? 0 : greenPixel );
                }
            }
        }

        // -----------------------------------------------------------------------------------------
        // Used by slow method.
        private unsafe void _interpolateRB_at_BR( int columnStart, int rowStart, byte* res, byte* data, int colorOffset ) {
            // bytePerPixelN = ceil(24 / 8) = 3 is the output size of a pixel, and
            // rowSkipWidthPixels is one output row.
            var bytePerPixelN      = ( byte ) System.Math.Ceiling( ( double ) BPPTarget / BPPSource );
            var rowSkipWidthPixels = bytePerPixelN * SourceWidth;

            byte greenOffset = 1;
            var sourceWidthMinusTwo = SourceWidth - 2;

            for( var y = rowStart + 2; y < SourceHeight - 2; y += 2 ) {
                var rowOffset = y * SourceWidth;
                for( var x = columnStart + 2; x < sourceWidthMinusTwo; x += 2 ) {
                    var offset       = rowOffset + x;
                    var resultOffset = bytePerPixelN * offset;

                    // Bayer interpolation
                    var q20 = offset - SourceWidth;
                    var q01 = offset - 1;

                    var q21 = offset + SourceWidth;

                    // q00, q02, q10 and q11 are the raw samples at upper-left, upper-right,
                    // lower-left and lower-right. At a blue site these are red, and at a red site
                    // blue. q22 and q3 are the raw greens above and to the left.
                    var q00 = data[ q20 - 1 ];
                    var q02 = data[ q20 + 1 ];
                    var q10 = data[ q21 - 1 ];
                    var q11 = data[ q21 + 1 ];
                    var q22 = data[ q20 ];

                    var q3  = data[ q01 ];

                    var rowOffsetBp = resultOffset - rowSkipWidthPixels;
                    var rowOffsetBm = resultOffset + rowSkipWidthPixels;

                    // Green values written by the green pass, at the four diagonals and, in q111,
                    // at the site itself.
                    byte q001 = res[ rowOffsetBp - bytePerPixelN + greenOffset ];
                    byte q011 = res[ rowOffsetBp + bytePerPixelN + greenOffset ];
                    byte q201 = res[ rowOffsetBm - bytePerPixelN + greenOffset ];
                    byte q211 = res[ rowOffsetBm + bytePerPixelN + greenOffset ];

                    byte q111 = res[ resultOffset + greenOffset ];

                    // The upper-left sample is copied unchanged into its own channel, which gives
                    // red and blue sites their raw value.
                    res[ rowOffsetBp - bytePerPixelN + colorOffset ] = q00;

                    // The green pixel above gets the mean of its left and right samples, corrected
                    // by the green second difference along that row. The pixel to the left is
                    // handled the same way using its upper and lower samples.
                    res[ rowOffsetBp + colorOffset ] = Clamp((q00 + q02) / 2 - (q001 - 2 * q22 + q011) / 2 );

                    res[ resultOffset - bytePerPixelN + colorOffset ] = Clamp((q00 + q10) / 2 - (q001 - 2 * q3 + q201) / 2 );

                    // laplacianX works along the upper-right/lower-left diagonal and laplacianY
                    // along the upper-left/lower-right one. Each gradient is the absolute green
                    // second difference plus the absolute difference of the two samples on that
                    // diagonal.
                    var laplacianXChannelValue = q011 - 2 * q111 + q201;
                    var laplacianXGradient     = System.Math.Abs( laplacianXChannelValue ) + System.Math.Abs( q10 - q02 );

                    var laplacianYChannelValue = q001 - 2 * q111 + q211;
                    var laplacianYGradient     = System.Math.Abs( laplacianYChannelValue ) + System.Math.Abs( q00 - q11 );

                    // The diagonal with the smaller gradient supplies the value. On a tie, all
                    // four diagonal samples are averaged, corrected by the four diagonal greens
                    // minus four times the centre green.
                    if( laplacianXGradient < laplacianYGradient ) {
                        res[ resultOffset + colorOffset ] = Clamp((q02 + q10) / 2 - (laplacianXChannelValue / 2 ) );
                    } else if( laplacianYGradient < laplacianXGradient ) {
                        res[ resultOffset + colorOffset ] = Clamp((q00 + q11) / 2 - (laplacianYChannelValue) / 2);
                    } else {
                        res[ resultOffset + colorOffset ] = Clamp((q02 + q10 + q00 + q11) / 4 - (q001 - 4 * q111 + q211 + q011 + q201) / 4);
                    }
                }
            }
        }

        // -----------------------------------------------------------------------------------------
        // Used by slow method
        // Used to avoid overflowing bytes during bayern interpolation
        private static byte Clamp( int value ) {
            // Keeps interpolated values in byte range: −7 becomes 0 and 300 becomes 255.
            if( value < 0 ) {
                return 0;
            }

            if( value > 255 ) {
                return 255;
            }

            return ( byte ) value;
        }

        // -----------------------------------------------------------------------------------------
        // Conversion between BRG and RGB when BPP is 24
        public static unsafe byte[] ConvertBetweenBgrAndRgb( byte[] input ) {
            // Works on a copy, so input is left unchanged.
            var result = input.ToArray();
            fixed( byte* p = result ) {
                // Walks backwards in steps of 3, swapping bytes i and i − 2; for 9 bytes it swaps
                // (8,6), (5,3) and (2,0). The steps line up with pixels only when the length is a
                // multiple of 3. With 10 bytes the swaps are (9,7), (6,4) and (3,1), and byte 0
                // stays.
                for( var i = result.Length - 1; i > 1; i -= 3 ) {
                    var buf0 = p[ i ];
                    p[ i ]     = p[ i - 2 ];
                    p[ i - 2 ] = buf0;
                }
            }

            return result;
        }
    }
}
