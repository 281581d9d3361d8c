/*
 * Holds raw frames with one 8-bit Bayer mosaic sample per pixel, converts them to 24-bit colour
 * through a shared PixelDataConverter, and writes them out as JPEG files or as a zipped container.
 * SetPixelFormat picks the mosaic layout that is passed to the converter. ConvertFrames replaces
 * the frames with cropped R,G,B buffers and sets IsRgb. ExportJpegs swaps such buffers to B,G,R,
 * the byte order of GDI+ 24-bit bitmaps, before JpegMaker copies them in; ExportJpeg then encodes
 * them at quality 85. With no raw frames held, ExportJpegs encodes the WPF BitmapFrames list
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace ValnoDor.Imaging {
    /// <summary>
    /// Each name gives the two colours on the first row of the 2x2 mosaic tile, as _setColorOffsets
    /// places them. BG has blue at column 0 and green at column 1 of row 0, with red at column 1 of
    /// row 1. Any other value is treated like BG.
    /// </summary>
    public enum PixelDataFormat {
        BG = 0,
        GB = 1,
        RG = 2,
        GR = 3
    }

    public class Imager: IDisposable {
        private ImageCodecInfo      _ici;
        private EncoderParameters   _ep;

        /// <summary>
        /// ConvertToRgb keeps no state between calls and allocates its buffers per call, which lets
        /// ConvertFrames run it on several frames at once.
        /// </summary>
        public PixelDataConverter   PixelDataConverter { get; }

        /// <summary>
        /// Bytes per row of the buffers handed to JpegMaker. For a width of 800 the formula gives
        /// (19200 + 23) &amp; ~23 = 19200 bits, and 19200 / 8 = 2400 bytes, exactly 800 * 3.
        /// </summary>
        public int      Stride     { get; }
        public bool     IsConverted { get; set; }

        public bool     IsRgb      { get; set; }
        public bool     IsBgr      => !IsRgb;

        private byte [] [] _frames;
        /// <summary>
        /// Assigning frames, including from ConvertFrames, clears IsConverted; IsRgb keeps its
        /// value.
        /// </summary>
        public byte [] []  Frames {
            get => _frames;
            set {
                _frames     = value;
                IsConverted = false;
            }
        }

        public List<BitmapFrame> BitmapFrames { get; set; }
        public PixelDataFormat   PixelDataFormat { get; set; }

        public int BPPTarget => 24;
        public int BPPSource => 8;

        public readonly int SourceWidth  = 816;
        public readonly int SourceHeight = 410;

        public readonly int TargetWidth  = 800;
        public readonly int TargetHeight = 400;

        public Imager( int sourceWidth = 816, int sourceHeight = 410, int targetWidth = 800, int targetHeight = 400,
            PixelDataFormat pixelDataFormat = PixelDataFormat.BG ) {
            _ici = ImageCodecInfo.GetImageEncoders().First( x => x.MimeType == "image/jpeg" );
            _ep  = new EncoderParameters( 1 );
            _ep.Param[ 0 ] = new EncoderParameter( Encoder.Quality, 85L );

            SourceWidth        = sourceWidth;
            SourceHeight       = sourceHeight;

            TargetWidth        = targetWidth;
            TargetHeight       = targetHeight;

            PixelDataFormat    = pixelDataFormat;

            // Taken from DirectShow documentation:
            //
            // The stride equals the image width in bytes padded to a round number (rounding is against ceiling, so 515 would be 516). 
            // Note the stride is always a multiple of 4, as the allocated buffer sizes are always multiples of 4.
            //
            // So:
            // padding = ((width * bpp + bpp - 1) & ~(bpp - 1))
            //
            // See: https://www.gamedev.net/forums/topic/629599-c-how-to-cope-with-stride-when-working-with-hi-res-framebuffer-pixels/
            Stride = ( ( TargetWidth * BPPTarget + BPPTarget - 1 ) & ~( BPPTarget - 1 ) ) / 8;

            PixelDataConverter = new PixelDataConverter( sourceWidth, sourceHeight, targetWidth, targetHeight );
        }

        /// <summary>
        /// Convert stored frames to byte analog of rgb.
        /// </summary>
        public void ConvertFrames() {
            // Requires Frames to be set. Each parallel iteration writes only its own slot of
            // tmpArr.
            var len    = _frames.Length;
            var tmpArr = new byte [ len ][];

            Parallel.For( 0, len, i => { tmpArr[ i ] = PixelDataConverter.ConvertToRgb( _frames[ i ], PixelDataFormat ); } );
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // The Frames setter clears IsConverted, so IsConverted has to be set after this
            // assignment.
            Frames      = tmpArr;
            IsConverted = true;
            IsRgb       = true;
        }

        public byte [] ConvertFrame( byte [] inputFrame ) {
            return PixelDataConverter.ConvertToRgb( inputFrame, PixelDataFormat );
        }

        /// <summary>
        /// Replaces each stored frame with a channel-swapped copy; IsRgb is not changed here.
        /// </summary>
        public void SwapRgbWithBgr() {
            for( var i = 0; i < _frames.Length; i++ ) {
                _frames[ i ] = PixelDataConverter.ConvertBetweenBgrAndRgb( _frames[ i ] );
            }
        }

        /// <summary>
        /// Flipping mirrors the 2x2 tile. From BG, a horizontal flip moves blue to column 1 (GB), a
        /// vertical flip moves it to row 1 (GR), and both flips bring red to column 0, row 0 (RG).
        /// </summary>
        public void SetPixelFormat( bool flippedX, bool flippedY ) {
            if( flippedX && !flippedY ) {
                PixelDataFormat = PixelDataFormat.GB;
            } else if( !flippedX && !flippedY ) {
                PixelDataFormat = PixelDataFormat.BG;
            } else if( !flippedX && flippedY ) {
                PixelDataFormat = PixelDataFormat.GR;
            } else if( flippedX && flippedY ) {
                PixelDataFormat = PixelDataFormat.RG;
            }
        }

        public void ExportJpegs( string directoryName, string filename ) {
            var i = 0;
            if( _frames != null && _frames.Length > 0 ) {
                foreach( var f in _frames ) {
                    var bgrFrame = IsRgb
                        ? PixelDataConverter.ConvertBetweenBgrAndRgb( f )
                        : f;
                    // Raw frames are numbered from 1 through the format string, while BitmapFrames
                    // below count from 0. Each bitmap is disposed right after saving.
                    ExportJpeg( directoryName, string.Format( filename, ++i ), bgrFrame ).Dispose();
                }
            } else {
                if( !Directory.Exists( directoryName ) ) {
                    Directory.CreateDirectory( directoryName );
                }

                foreach( var frame in BitmapFrames ) {
                    var enc = new JpegBitmapEncoder();
                    enc.Frames.Add( frame );

                    using( var fs = new FileStream( Path.Combine( directoryName, string.Format( filename, i++ ) ), FileMode.Create ) ) {
                        enc.Save( fs );
                    }
                }
            }
        }

        /// <summary>
        /// The buffer must be B,G,R with TargetWidth × TargetHeight pixels laid out with Stride.
        /// The caller owns the returned bitmap.
        /// </summary>
        public Bitmap ExportJpeg( string directoryName, string filename, byte[] inputArray ) {
            var output = JpegMaker.CreateJpeg( inputArray, TargetWidth, TargetHeight, Stride );

            if( !Directory.Exists( directoryName ) ) {
                Directory.CreateDirectory( directoryName );
            }

            output.Save( directoryName + "/" + filename, _ici, _ep );
            return output;
        }

        /// <summary>
        /// Zips the directory into a sibling file with ".vid" appended, copies "100.jpg" beside it
        /// and deletes the directory. This needs at least 100 raw frames, or 101 BitmapFrames.
        /// File.Copy does not overwrite an existing target.
        /// </summary>
        public void ExportContainer( string directoryName ) {
            ExportJpegs( directoryName, "{0}.jpg" );

            ZipFile.CreateFromDirectory( directoryName, directoryName + ".vid" );

            File.Copy( Path.Combine( directoryName, "100.jpg" ), directoryName + ".jpg" );

            Directory.Delete( directoryName, true );
        }

        public void Dispose() {
            _frames = null;
            BitmapFrames?.Clear();
        }
    }

    public abstract class JpegMaker {
        /// <summary>
        /// Source rows start every stride bytes, bitmap rows follow the bitmap's own stride, and
        /// width * 3 bytes are copied per row. So rawData needs at least (height - 1) * stride +
        /// width * 3 bytes. No JPEG encoding happens here.
        /// </summary>
        public static Bitmap CreateJpeg( byte[] rawData, int width, int height, int stride ) {
            // The rows are copied into the bitmap's own memory, as the array may move once this returns.
            var bitmap = new Bitmap( width, height, PixelFormat.Format24bppRgb );
            var bits   = bitmap.LockBits( new Rectangle( 0, 0, width, height ), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb );
            for( var y = 0; y < height; y++ ) {
                System.Runtime.InteropServices.Marshal.Copy( rawData, y * stride, bits.Scan0 + y * bits.Stride, width * 3 );
            }
            bitmap.UnlockBits( bits );
            return bitmap;
        }

        public static BitmapFrame CreateBitmapFrame( byte[] rawData, int width, int height, int stride ) {
            // Rgb24 at 96 DPI takes R,G,B buffers such as ConvertToRgb output without a channel
            // swap.
            return BitmapFrame.Create( BitmapSource.Create( width, height,  96d,  96d, System.Windows.Media.PixelFormats.Rgb24, null, rawData, stride ) );
        }
    }
}
