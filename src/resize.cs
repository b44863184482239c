public class Resize
{
    // resizes 8 bit image
    private byte[] image_out;
    public Resize(byte[] image, int width_in, int height_in, int width_out, int height_out)
    {
        // Each input tile of step_x by step_y pixels maps to an output tile of block_w by block_h
        // pixels. For 640 to 320 wide, the gcd is 320, so step_x is 2 and block_w is 1.
        int divisor_w = calc_gcd(width_in, width_out);
        int divisor_h = calc_gcd(height_in, height_out);

        int step_x = width_in / divisor_w;
        int step_y = height_in / divisor_h;
        int block_w = width_out / divisor_w;
        int block_h = height_out / divisor_h;
        // Each of a tile's block_w by block_h windows spans this many pixels, so the last one
        // ends at the tile's edge (2 by 2 when halving).
        int window_w = step_x - block_w + 1;
        int window_h = step_y - block_h + 1;
        
        // The output is one byte per pixel, row-major, width_out * height_out long.
        image_out = new byte[width_out * height_out];
        int x, y, idx_line = 0, idx_block = 0;
        int i, j, value, window_sum;

        for (y = 0; y < height_in; y += step_y) {
            for (x = 0; x < width_in; x += step_x) {
                for (j = 0; j < block_h; j++) {
                    for (i = 0; i < block_w; i++) {
                        window_sum = 0;
                        // Averages a window of input pixels starting at offset (i, j) inside the
                        // current input tile.
                        for (int k = j; k < window_h + j; k++) {
                            for (int l = i; l < window_w + i; l++) {
                                window_sum += image[(y + k) * width_in + (x + l)];
                            }
                        }

                        // Integer division truncates, so the average rounds down and always fits
                        // in a byte.
                        image_out[(idx_block + j) * width_out + idx_line + i] = (byte)(window_sum / (window_w * window_h));
                    }
                }

                // Moves to the next output tile in the same row of tiles.
                idx_line += block_w;
            }

            // Moves to the next row of output tiles and resets the column offset.
            idx_block += block_h;
            idx_line = 0;
        }
    }
    
    /// <summary>
    /// Euclid's algorithm. For (640, 480): 640 % 480 = 160, then 480 % 160 = 0, so it returns 160.
    /// It returns 1 when the inputs share no factor, and 0 if the smaller input is 0.
    /// </summary>
    public int calc_gcd(int a, int b)
    {
        int divisor_a = a < b ? a : b;
        int divisor_b = a < b ? b : a;

        while (divisor_a > 1)
        {
            // Stops early once the smaller value divides the larger; that smaller value is the
            // gcd.
            if (divisor_b % divisor_a == 0)
                break;

            int previous = divisor_a;
            divisor_a = divisor_b % divisor_a;
            divisor_b = previous;
        }

        return divisor_a;
    }

    /// <summary>
    /// Returns the buffer built in the constructor.
    /// </summary>
    public byte[] get_result()
    {
        return image_out;
    }
}
