/*
 * Holds a picture as 32-bit packed pixels in unmanaged memory, laid out row by row so pixel (x, y)
 * sits at x + y*Width. An image is made by wrapping a given buffer, by allocating a blank one, or
 * by decoding a gzip stream. That stream holds two 16-bit sizes, then every pixel, and can be
 * thinned by a reduction factor. Join, Scale, ScaleToWidth and Rotate each allocate a new Image,
 * read this one through its pointer and leave it unchanged. Dispose or the finalizer frees Buffer
 * once with FreeHGlobal, so pixel work must come before disposal.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dalrovo.MediaFramework.Graphics
{
   public class Image : IDisposable
   {
      private Boolean _disposed;
      /// <summary>
      /// Typed view of Buffer, used for all pixel reads and writes; nulled on disposal.
      /// </summary>
      private unsafe uint* _bufferPointer;

      /// <summary>
      /// Wraps the caller's memory without copying, which must hold at least width*height 32-bit
      /// pixels; disposal still passes it to FreeHGlobal.
      /// </summary>
      public unsafe Image(IntPtr buffer, Int32 width, Int32 height)
      {
         Width = width;
         Height = height;
         Buffer = buffer;
         _bufferPointer = (uint*) Buffer.ToPointer();
      }

      public unsafe Image(Int32 width, Int32 height)
      {
         Width = width;
         Height = height;
         // Four bytes per pixel; the memory is not cleared.
         Buffer = Marshal.AllocHGlobal(width * height * 4);
         _bufferPointer = (uint*) Buffer.ToPointer();
      }

      public unsafe Image(Stream stream, Int32 reductionFactor)
      {
         using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
         using (var reader = new BinaryReader(gzip))
         {
            var width = reader.ReadUInt16();
            var height = reader.ReadUInt16();
            // Integer division drops the remainder. With width 5 and factor 2, Width is 2 while
            // columns 0, 2 and 4 are sampled, so the third sample falls outside. A factor of 0
            // throws DivideByZeroException here.
            Width = width / reductionFactor;
            Height = height / reductionFactor;
            // checked makes an oversized product throw OverflowException instead of allocating a
            // wrapped size.
            Buffer = Marshal.AllocHGlobal(checked(Width * Height * 4));
            _bufferPointer = (uint*) Buffer.ToPointer();

            var row = 0;
            for (var y = 0; y < height; y += reductionFactor, row++)
            {
               var column = 0;
               for (var x = 0; x < width; x += reductionFactor, column++)
               {
                  var pixel = reader.ReadUInt32();
                  // Drops the extra sample from a leftover partial block, as in the width 5
                  // example, while still consuming it from the stream.
                  if (row < Height && column < Width)
                     _bufferPointer[row * Width + column] = pixel;
                  // Skips the factor-1 unsampled pixels after it, up to the end of the row.
                  for (var skip = 1; skip < reductionFactor && x + skip < width; skip++)
                     reader.ReadUInt32();
               }
               // Skips the factor-1 unsampled rows, or as many as are left after the last
               // sampled row; at factor 1 nothing is skipped.
               for (var x = 0; x < width * Math.Min(reductionFactor - 1, height - y - 1); x++)
                  reader.ReadInt32();
            }
         }
      }

      public IntPtr Buffer { get; private set; }
      public Int32 Width { get; private set; }
      public Int32 Height { get; private set; }

      /// <summary>
      /// The direction says where this image ends up: North puts it below the argument, South
      /// above, West to the right and East to the left. Any other value falls to the vertical case
      /// and is placed like South.
      /// </summary>
      public unsafe Image Join(Image image, Direction direction)
      {
         switch (direction)
         {
            case Direction.North:
            case Direction.South:
            default:
               if (Width != image.Width)
                  throw new ArgumentException("When joining vertically the width of both images must be the same.",
                                              "image");
               break;

            case Direction.East:
            case Direction.West:
               if (Height != image.Height)
                  throw new ArgumentException("When joining horizontally the height of both images must be the same.",
                                              "image");
               break;
         }

         var width = Width;
         // Vertical case. For a 4x3 image joined North with a 4x2 image, the result is 4x5, with
         // this image at rows 2 to 4 and the argument at rows 0 to 1.
         var height = Height + image.Height;
         var x1 = 0;
         var y1 = direction == Direction.North ? image.Height : 0;
         var x2 = 0;
         var y2 = direction == Direction.North ? 0 : Height;

         if (direction == Direction.East || direction == Direction.West)
         {
            width = Width + image.Width;
            height = Height;
            x1 = direction == Direction.West ? image.Width : 0;
            y1 = 0;
            x2 = direction == Direction.West ? 0 : Width;
            y2 = 0;
         }

         var joined = new Image(width, height);

         // Copies this image row by row to its offset (x1, y1), then the argument to (x2, y2), in
         // the result's row stride.
         for (var y = 0; y < Height; y++)
         {
            var sourceOffset = y*Width;
            var targetOffset = x1 + (y + y1)*width;

            for (var x = 0; x < Width; x++)
               joined._bufferPointer[targetOffset + x] = _bufferPointer[sourceOffset + x];
         }
         for (var y = 0; y < image.Height; y++)
         {
            var sourceOffset = y*image.Width;
            var targetOffset = x2 + (y + y2)*width;

            for (var x = 0; x < image.Width; x++)
               joined._bufferPointer[targetOffset + x] = image._bufferPointer[sourceOffset + x];
         }

         return joined;
      }

      /// <summary>
      /// Box filter: ratio is source size over target size, and each target pixel gathers the
      /// source block starting at the truncated x*ratio, about ratio pixels wide, clipped at the
      /// source edge. Scaling 4x4 to 2x2 gives ratio 2, so each output pixel draws on a 2x2 block
      /// and values holds 4 entries.
      /// </summary>
      public unsafe Image Scale(Int32 width, Int32 height)
      {
         var widthRatio = (Double) Width/width;
         var heightRatio = (Double) Height/height;
         var scaled = new Image(width, height);
         // Sized for the largest block that rounding can produce, ceiling times ceiling.
         var values = new Double[(Int32) (Math.Ceiling(widthRatio)*Math.Ceiling(heightRatio))];

         for (var x = 0; x < width; x++)
         {
            for (var y = 0; y < height; y++)
            {
               var i = 0;
               for (var x2 = (Int32) (x*widthRatio); x2 < (Int32) (x*widthRatio) + widthRatio && x2 < Width; x2++)
               {
                  for (var y2 = (Int32) (y*heightRatio); y2 < (Int32) (y*heightRatio) + heightRatio && y2 < Height; y2++)
                  {
                     values[i] = _bufferPointer[x2 + y2*Width];
                     i++;
                  }
               }

               // Each 8-bit channel of the packed colour is averaged on its own, so no carry
               // spills into the next channel.
               UInt32 pixel = 0;
               for (var shift = 0; shift < 32; shift += 8)
                  pixel |= (UInt32) values.Average(value => ((UInt32) value >> shift) & 0xFF) << shift;
               // The cast of each channel average truncates its fraction.
               scaled._bufferPointer[x + y*width] = pixel;
            }
         }

         return scaled;
      }

      public Image ScaleToWidth(Int32 width)
      {
         // Keeps the aspect ratio, truncating the height: 200x100 scaled to width 50 becomes
         // 50x25.
         return Scale(width, (Int32) (Height*((Single) width/Width)));
      }

      public unsafe Image Rotate(Rotation rotation)
      {
         var isRotation180 = rotation == Rotation.Rotation180;
         // Quarter turns swap the sides; a half turn keeps them.
         var width = !isRotation180 ? Height : Width;
         var height = !isRotation180 ? Width : Height;
         var rotated = new Image(width, height);

         var newX = 0;
         var newY = 0;

         for (var x = 0; x < Width; x++)
         {
            for (var y = 0; y < Height; y++)
            {
               switch (rotation)
               {
                  case Rotation.Rotation90:
                     // Clockwise: in a 3x2 source, pixel (0,0) goes to (1,0) of the 2x3 result,
                     // its top-right corner.
                     newX = rotated.Width - y - 1;
                     newY = x;
                     break;
                  case Rotation.Rotation180:
                     newX = rotated.Width - x - 1;
                     newY = rotated.Height - y - 1;
                     break;
                  case Rotation.Rotation270:
                     // Counterclockwise: pixel (0,0) goes to the bottom-left corner, (0,
                     // Height-1).
                     newX = y;
                     newY = rotated.Height - x - 1;
                     break;
               }

               rotated._bufferPointer[newX + newY*rotated.Width] = _bufferPointer[x + y*Width];
            }
         }

         return rotated;
      }

      public void Dispose()
      {
         Dispose(true);
         // The buffer is already freed, so the finalizer is not needed.
         GC.SuppressFinalize(this);
      }

      protected unsafe void Dispose(Boolean disposing)
      {
         // Makes repeat calls do nothing, so FreeHGlobal runs once.
         if (_disposed)
            return;
         _disposed = true;

         _bufferPointer = null;
         Marshal.FreeHGlobal(Buffer);
      }

      ~Image()
      {
         Dispose(false);
      }
   }
}
