/*
 * Rebuilds a grayscale image from a file of packed fractal mappings. Decode reads a small header
 * and the mapping bits, then walks the image in square tiles of range blocks, left to right and
 * top to bottom. Each tile is copied into outPixels, decodePart applies its mappings noIterations
 * times, and the result is copied back into picture. Tiles that would pass the right or bottom
 * edge are pulled back to overlap decoded blocks, which stay fixed. Optional seam smoothing
 * follows, and getBitmap or SavePicture turn picture into a Bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;


namespace FractalCompression
{
    public class FractalDecoder
    {
        /// <summary>
        /// Range blocks are the 4x4 targets each mapping writes. Domain blocks are the 8x8 sources,
        /// halved in each direction to fit a range block. Both are public and static, so changing
        /// them affects every decoder and any other code that reads them.
        /// </summary>
        public  static Size _rangeSize = new Size(4, 4);
        public  static Size _domainSize = new Size(8, 8);

        /// <summary>
        /// Header values from Decode: the image size in range blocks, and the side of a square tile
        /// in range blocks.
        /// </summary>
        int numRangeBlockPerRow;
        int numRangeBlocksPerColumn;
        int numRangeBlocksInPictureBlockRow;

        /// <summary>
        /// Multiplier applied to each mapping's domain coordinates; getBitmap resets it to 1.
        /// </summary>
        int faktor = 1;
        /// <summary>
        /// Tile size in pixels, built from the range width on both sides, so tiles are square.
        /// </summary>
        Size PictureBlockSize;
        /// <summary>
        /// outPixels and temp are tile-sized buffers that decodePart swaps after each pass; after
        /// Decode, outPixels holds the last tile decoded.
        /// </summary>
        byte[,] outPixels;
        byte[,] temp;
        /// <summary>
        /// Whole image, indexed [row, column]; tiles are copied out of it and back into it.
        /// </summary>
        byte[,] picture;
        bool _postProccess;

        /// <summary>
        /// Packed mapping bits read by Decode, from which the FractalMap instances are built in
        /// order.
        /// </summary>
        byte[] compacted;
        /// <summary>
        /// Default pass count. getBitmap overwrites it, while the path-based SavePicture uses
        /// whatever value it holds.
        /// </summary>
        int noIterations = 10;

        public int NoIterations
        {
            get { return noIterations; }
            set { noIterations = value; }
        }
        public FractalDecoder(bool postProccess)
        {
            _postProccess = postProccess;
        }
        /// <summary>
        /// Decodes the file with iterationNum passes per tile, then copies picture into a new
        /// Bitmap with the same gray in red, green and blue. The caller disposes the result.
        /// </summary>
        public Bitmap getBitmap(string codedPath, int iterationNum)
        {
            faktor = 1;
            noIterations = iterationNum;
            Decode(codedPath);

            // picture is [row, column], so dimension 1 is the width and dimension 0 the height.
            Bitmap outputBitmap = new Bitmap(picture.GetLength(1), picture.GetLength(0));

            for (int i = 0; i < outputBitmap.Height; i++)
            {
                for (int j = 0; j < outputBitmap.Width; j++)
                {
                    outputBitmap.SetPixel(j, i, Color.FromArgb(picture[i, j], picture[i, j], picture[i, j]));
                }
            }

            return (outputBitmap);
        }
        public void SavePicture(string codedPath, string outputPath)
        {
            Bitmap outputBitmap = getBitmap(codedPath, noIterations);

            outputBitmap.Save(outputPath, ImageFormat.Jpeg);
            outputBitmap.Dispose();
        }
        /// <summary>
        /// Softens seams between range blocks: each pair of pixels straddling a block border keeps
        /// 5/6 of itself and takes 1/6 of its neighbour, so 60 and 120 become 70 and 110. Vertical
        /// borders are blended first; the horizontal pass then reads the already blended values.
        /// </summary>
        private void postProcess(int numRangeBlockPerRow, int numRangeBlocksPerColumn)
        {
            int height = numRangeBlocksPerColumn * _rangeSize.Height;
            int width = numRangeBlockPerRow * _rangeSize.Width;
            // j is the last column of a block (3, 7, 11, ...); stopping before width - 1 keeps j +
            // 1 in range and skips the image's outer edge.
            for (int j = _rangeSize.Width - 1; j < width - 1; j += _rangeSize.Width)
            {
                for (int k = 0; k < height; k++)
                {
                    // Each result is a weighted average of two bytes, so it stays within 0..255
                    // before the cast.
                    int a = (int)(picture[k, j] * 5.0 / 6.0 + picture[k, j + 1] * 1.0 / 6.0);
                    int b = (int)(picture[k, j] * 1.0 / 6.0 + picture[k, j + 1] * 5.0 / 6.0);
                    picture[k, j] = (byte)a;
                    picture[k, j + 1] = (byte)b;
                }
            }

            // Same blend across horizontal borders, with j now a row index.
            for (int j = _rangeSize.Width - 1; j < height - 1; j += _rangeSize.Width)
            {
                for (int k = 0; k < width; k++)
                {
                    int a = (int)(picture[j, k] * 5.0 / 6.0 + picture[j + 1, k] * 1.0 / 6.0);
                    int b = (int)(picture[j, k] * 1.0 / 6.0 + picture[j + 1, k] * 5.0 / 6.0);
                    picture[j, k] = (byte)a;
                    picture[j + 1, k] = (byte)b;
                }
            }

        }
        /// <summary>
        /// Runs the given mappings on the current outPixels with no offsets and saves that window
        /// as BMP. Decode must run first, because it allocates outPixels, temp and
        /// PictureBlockSize.
        /// </summary>
        public void SavePicture(List<FractalMap> mappings, string outputPath)
        {
            decodePart(mappings, 0,0);
            

            Bitmap outputBitmap = new Bitmap(outPixels.GetLength(1), outPixels.GetLength(0));

            for (int i = 0; i < outputBitmap.Height; i++)
            {
                for (int j = 0; j < outputBitmap.Width; j++)
                {
                    outputBitmap.SetPixel(j, i, Color.FromArgb(outPixels[i, j], outPixels[i, j], outPixels[i, j]));
                }
            }

            outputBitmap.Save(outputPath, ImageFormat.Bmp);
            outputBitmap.Dispose();
        }
        /// <summary>
        /// Writes the current outPixels window as BMP without decoding; after Decode, that window
        /// is the last tile.
        /// </summary>
        public void SavePicture2(string outputPath)
        {
            Bitmap outputBitmap = new Bitmap(outPixels.GetLength(1), outPixels.GetLength(0));

            for (int i = 0; i < outputBitmap.Height; i++)
            {
                for (int j = 0; j < outputBitmap.Width; j++)
                {
                    outputBitmap.SetPixel(j, i, Color.FromArgb(outPixels[i, j], outPixels[i, j], outPixels[i, j]));
                }
            }

            outputBitmap.Save(outputPath, ImageFormat.Bmp);
            outputBitmap.Dispose();
        }
        /// <summary>
        /// Reads three Int16 values (blocks per row, blocks per column, tile side in blocks),
        /// followed by the packed mappings.
        /// </summary>
        public void Decode(string path )
        {
            BinaryReader reader = new BinaryReader(new FileStream(path, FileMode.Open));

            
            
            numRangeBlockPerRow = reader.ReadInt16();
            numRangeBlocksPerColumn = reader.ReadInt16();
            numRangeBlocksInPictureBlockRow = reader.ReadInt16();
          
          
            // Integer division drops a partial last byte, so one extra byte is requested to cover
            // it.
            compacted = reader.ReadBytes(numRangeBlockPerRow * numRangeBlocksPerColumn * FractalMap.CompactLength / 8 + 1);


            int indexBit = 0;
            int byteIdx = 0;

            PictureBlockSize = new Size(numRangeBlocksInPictureBlockRow * _rangeSize.Width, numRangeBlocksInPictureBlockRow * _rangeSize.Width);
            outPixels = new byte[numRangeBlocksInPictureBlockRow * _rangeSize.Height, numRangeBlocksInPictureBlockRow * _rangeSize.Width];
            temp = new byte[numRangeBlocksInPictureBlockRow * _rangeSize.Height, numRangeBlocksInPictureBlockRow * _rangeSize.Width];
            picture = new byte[numRangeBlocksPerColumn * _rangeSize.Height, numRangeBlockPerRow * _rangeSize.Width];

            // Every pixel starts at mid gray, the point from which each tile's iterations begin;
            // overlap areas copied in later already hold decoded values.
            for (int i = 0; i < picture.GetLength(0); i++)
                for (int j = 0; j < picture.GetLength(1); j++)
                    picture[i, j] = 128;


            int x = 0, y = 0, offsetX = 0, offsetY = 0;
            int numRangeBlocks = numRangeBlockPerRow * numRangeBlocksPerColumn;
            int decodedPictureBlocks = 0;
            double k = 1;
            int a = 0, b = 0;
            
            
            // Each tile subtracts its mapping count, and the y check below also ends the loop
            // after the last tile row.
            while (numRangeBlocks>0)
            {
                List<FractalMap> mappings = new List<FractalMap>();
                int number = numRangeBlocksInPictureBlockRow * numRangeBlocksInPictureBlockRow;


                // The tile passes the right edge, so it moves back to end at the last column. a
                // counts the block columns it shares with the previous tile, and number counts
                // only the new ones. With 10 blocks per row and tiles of 4, the tile at x = 8
                // moves to x = 6, with a = 2 and number = 2 * 4 = 8.
                if (x + numRangeBlocksInPictureBlockRow > numRangeBlockPerRow)
                {
                    number = numRangeBlockPerRow % numRangeBlocksInPictureBlockRow * (numRangeBlocksInPictureBlockRow);
                    a = x + numRangeBlocksInPictureBlockRow - numRangeBlockPerRow;
                    x = numRangeBlockPerRow - numRangeBlocksInPictureBlockRow;
                }
               // At the start of each tile row a is cleared. In a partial last row the tile moves
               // up and k scales the count to its new rows. k and b are not reset, so they also
               // apply to every later tile in that row.
               if (x == 0)
               {
                   a = 0;
                   if (y + numRangeBlocksInPictureBlockRow > numRangeBlocksPerColumn)
                   {
                       // With 10 blocks per column and tiles of 4, the row at y = 8 moves to y = 6
                       // with b = 2 and k = 0.5. A full tile then decodes 8 mappings, and the
                       // corner tile, already cut to 8, decodes 4.
                       k = (double)(numRangeBlocksPerColumn % numRangeBlocksInPictureBlockRow) / numRangeBlocksInPictureBlockRow;
                       b = y + numRangeBlocksInPictureBlockRow - numRangeBlocksPerColumn;
                       y = numRangeBlocksPerColumn - numRangeBlocksInPictureBlockRow;
                       
                   } 
               }
               number = (int)(Math.Floor(number*k));  
               numRangeBlocks -= (number); 
                


                
                // byteIdx and indexBit are passed by reference, so each call continues from where
                // the previous one stopped; tile order therefore decides which mapping belongs to
                // which block.
                for (int i = 0; i < number; i++)
                {
                    mappings.Add(new FractalMap(compacted, ref byteIdx, ref indexBit));
                }
                offsetX = x * _rangeSize.Width;
                offsetY = y * _rangeSize.Height;

                // Loads the tile, including any overlap from earlier tiles, as the starting image
                // for decodePart.
                for (int i = 0; i < PictureBlockSize.Height; i++)
                    for (int j = 0; j < PictureBlockSize.Width; j++)
                        outPixels[i, j] = picture[offsetY + i, offsetX + j];

                // a and b, the columns and rows of range blocks that overlap the neighbouring tile,
                // are non-zero only for a pulled-back tile. decodePart skips them.
                decodePart(mappings, a * _rangeSize.Width, b * _rangeSize.Height);


                // Writes the whole tile back; decodePart leaves the overlap unchanged, so earlier
                // results survive.
                for (int i = 0; i < outPixels.GetLength(0); i++)
                    for (int j = 0; j < outPixels.GetLength(1); j++)
                        picture[offsetY + i, offsetX + j] = outPixels[i, j];

                // Steps one tile right; wrapping to 0 starts the next tile row.
                x = (x + numRangeBlocksInPictureBlockRow) % numRangeBlockPerRow;
                if (x == 0)
                    y += numRangeBlocksInPictureBlockRow;
                decodedPictureBlocks++;
                Console.WriteLine(decodedPictureBlocks);

                if (y >= numRangeBlocksPerColumn)
                    break;
            }



            // Smoothing runs once on the whole image, after all tiles are decoded.
            if (_postProccess)
                postProcess(numRangeBlockPerRow, numRangeBlocksPerColumn);


            reader.Close();
        }
        /// <summary>
        /// Applies the tile's mappings noIterations times. Each pass reads domains from outPixels,
        /// writes range blocks into temp, then swaps the two, so every mapping in a pass sees the
        /// previous pass's image. xoff and yoff keep the overlap columns and rows out of the range
        /// blocks.
        /// </summary>
        private void decodePart( List<FractalMap> mappings, int xoff, int yoff)
        {
            



            int iterations = 0;
            while (iterations < noIterations)
            {
                // Copying first keeps pixels that no mapping writes, such as the overlap, from
                // being lost at the swap.
                for (int i = 0; i < PictureBlockSize.Height; i++)
                    for (int j = 0; j < PictureBlockSize.Width; j++)
                        temp[i, j] = outPixels[i, j];

                for (int idx = 0; idx < mappings.Count; idx++)
                {
                    Point position = rangeBlockPosition(idx, outPixels.GetLength(1), xoff, yoff);
                    int y = position.Y;
                    int x = position.X;
                    
                    // Domain coordinates are relative to the tile window, not the whole picture.
                    byte[,] convertedBlock = transformToRangeBlock(outPixels, mappings[idx].X*faktor, mappings[idx].Y* faktor, mappings[idx].Isometry);


                    for (int i = 0; i < _rangeSize.Height; i++)
                        for (int j = 0; j < _rangeSize.Width; j++)
                        {
                            // Contrast scales the shrunk domain pixel and LumShift adds an offset,
                            // then the result is clamped: 200 with contrast 1.5 and shift -20
                            // gives 280, stored as 255.
                            int bright = (int)(convertedBlock[i, j] * mappings[idx].Contrast) + mappings[idx].LumShift;
                            temp[i + y, j + x] = (byte)(bright >= 255 ? 255 : (bright < 0 ? 0 : bright));
                        }
                }
                // After the swap, outPixels holds the new image and the old buffer becomes the
                // next pass's target.
                byte[,] t = outPixels;
                outPixels = temp;
                temp = t;
                iterations++;
            }
        }

        /// <summary>
        /// Top left corner of the range block that mapping idx codes in a square window
        /// windowWidth pixels wide, past the xoff columns and yoff rows of the neighbouring tiles.
        /// The encoder's Util scores each mapping at the same place.
        /// </summary>
        internal static Point rangeBlockPosition(int idx, int windowWidth, int xoff, int yoff)
        {
            // Range blocks fill the window row by row, (windowWidth - xoff) / 4 per row. With a
            // 16-pixel window and xoff = 8, idx 0, 1 and 2 land at (8,0), (12,0) and (8,4).
            int y = yoff + idx*_rangeSize.Width / (windowWidth - xoff) * _rangeSize.Height; //int division
            int x = idx * _rangeSize.Width % (windowWidth - xoff)+xoff;
            return new Point(x, y);
        }

        /// <summary>
        /// Shrinks the 8x8 domain block whose top left is (X, Y) in input to 4x4 by averaging each
        /// 2x2 group, then applies the rotation or reflection chosen by isometry. input must extend
        /// 8 rows below Y and 8 columns right of X.
        /// </summary>
        internal static byte[,] transformToRangeBlock(byte[,] input, int X, int Y, int isometry)
        {
            
            byte[,] temp = new byte[_rangeSize.Height, _rangeSize.Width];
            int[,] sumPixels = new int[_rangeSize.Height, _rangeSize.Width];
            
            int jj = temp.GetLength(0);
            int ii = temp.GetLength(1);

            // y = Y + i, x = X + j;
            int horizontalFactor = _domainSize.Width / _rangeSize.Width;
            int verticalFactor = _domainSize.Height / _rangeSize.Height;
            int pixelNum = horizontalFactor * verticalFactor;
            // Each domain pixel adds into the cell at half its row and column; dividing by
            // pixelNum (4) gives the mean, so 10, 20, 30 and 40 give 25.
            for (int i = 0; i < _domainSize.Height; i++)
                for (int j = 0; j < _domainSize.Width; j++)
                    sumPixels[ i / verticalFactor ,j / horizontalFactor] += input[Y + i, X + j];
               
            
            // 0 keeps the block; 1 turns it a quarter turn clockwise, 2 a half turn, 3 a quarter
            // turn counterclockwise; 4 mirrors it about the anti-diagonal, 5 left to right, 6
            // about the main diagonal, 7 top to bottom. Any other value returns a block of zeros.
            switch (isometry)
            {
                case 0:
                    for ( int i =0; i <ii; i++)
                        for (int j = 0; j < jj; j++)
                            temp[i, j] = (byte)(sumPixels[i, j] / pixelNum);
                    break;
                case 1:
                    for (int i = 0; i < ii; i++)
                        for (int j = 0; j < jj; j++)
                            temp[i, j] = (byte)(sumPixels[ii - j - 1, i] / pixelNum);
                    break;
                case 2:
                    for ( int i = 0; i < ii; i++)
                        for (int j = 0; j < jj; j++)
                            temp[i, j] = (byte)(sumPixels[ii - i - 1, ii - j - 1]/pixelNum);
                    break;
                case 3:
                    for (int i = 0; i < ii; i++)
                        for (int j = 0; j < jj; j++)
                            temp[i, j] = (byte)(sumPixels[j, ii - i - 1] / pixelNum);
                    break;
                case 4:
                    for (int i = 0; i < ii; i++)
                        for (int j = 0; j < jj; j++)
                            temp[i, j] = (byte)(sumPixels[ii - j - 1, ii - i - 1] / pixelNum);
                    break;
                case 5:
                    for (int i = 0; i < ii; i++)
                        for (int j = 0; j < jj; j++)
                            temp[i, j] = (byte)(sumPixels[i, ii - j - 1] / pixelNum);
                    break;
                case 6:
                    for (int i = 0; i < ii; i++)
                        for (int j = 0; j < jj; j++)
                            temp[i, j] = (byte)(sumPixels[j, i] / pixelNum);
                    break;
                case 7:
                    for (int i = 0; i < ii; i++)
                        for (int j = 0; j < jj; j++)
                            temp[i, j] = (byte)(sumPixels[ii - i - 1, j] / pixelNum);
                    break;
            }

            return temp;
        }
    }
}
