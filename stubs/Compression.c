/*
 * Stand-in for the native Compression.dll, which the product does not ship here: the four codec
 * functions that CImageStreamTIFF calls, with a lossless code of its own.
 *
 * Masks: pairs of (run length 1..255, byte value).
 * 16-bit images: each pixel is coded against the one before it (0 before the first):
 *   0x00..0x7F  the pixel is the previous one plus (code - 64);
 *   0x80..0xBF  the previous pixel repeats (code - 0x80 + 2) times;
 *   0xC0 lo hi  the pixel itself.
 * A code of 4 bytes or fewer is refused (0 or -1, "not compressed"): the callers would keep it inside the directory entry, where no strip reader looks.
 */

int byte_rle_compress(unsigned char *output, const unsigned char *input, int nbytes)
{
    int in = 0, out = 0;
    while (in < nbytes)
    {
        int run = 1;
        while (in + run < nbytes && run < 255 && input[in + run] == input[in])
            run++;
        if (out + 2 >= nbytes)
            return 0;
        output[out++] = (unsigned char)run;
        output[out++] = input[in];
        in += run;
    }
    return out > 4 ? out : 0;
}

int byte_rle_decompress(unsigned char *output, int nbytes, const unsigned char *input, int nbytez)
{
    int in = 0, out = 0;
    if (nbytez % 2 != 0)
        return -1;
    while (in < nbytez)
    {
        int run = input[in++];
        unsigned char value = input[in++];
        if (run == 0 || out + run > nbytes)
            return -1;
        while (run-- > 0)
            output[out++] = value;
    }
    return out;
}

int byte16_xgs_compress(unsigned char *output, const unsigned char *input, int nrows, int ncols)
{
    int count = nrows * ncols, room = 2 * count, out = 0, i = 0;
    int previous = 0;
    while (i < count)
    {
        int pixel = input[2 * i] | (input[2 * i + 1] << 8);
        int run = 0;
        while (i + run < count && run < 65 && (input[2 * (i + run)] | (input[2 * (i + run) + 1] << 8)) == previous)
            run++;
        if (run >= 2)
        {
            if (out + 1 > room)
                return -1;
            output[out++] = (unsigned char)(0x80 + run - 2);
            i += run;
            continue;
        }
        if (pixel - previous >= -64 && pixel - previous <= 63)
        {
            if (out + 1 > room)
                return -1;
            output[out++] = (unsigned char)(pixel - previous + 64);
        }
        else
        {
            if (out + 3 > room)
                return -1;
            output[out++] = 0xC0;
            output[out++] = (unsigned char)(pixel & 0xFF);
            output[out++] = (unsigned char)(pixel >> 8);
        }
        previous = pixel;
        i++;
    }
    return out > 4 ? out : -1;
}

int byte16_xgs_decompress(unsigned char *output, int nrows, int ncols, const unsigned char *input, int nbytez)
{
    int count = nrows * ncols, in = 0, n = 0;
    int previous = 0;
    while (in < nbytez)
    {
        int code = input[in++], repeat = 1;
        if (code < 0x80)
        {
            previous = (previous + code - 64) & 0xFFFF;
        }
        else if (code < 0xC0)
        {
            repeat = code - 0x80 + 2;
        }
        else if (code == 0xC0 && in + 2 <= nbytez)
        {
            previous = input[in] | (input[in + 1] << 8);
            in += 2;
        }
        else
        {
            return -1;
        }
        if (n + repeat > count)
            return -1;
        while (repeat-- > 0)
        {
            output[2 * n] = (unsigned char)(previous & 0xFF);
            output[2 * n + 1] = (unsigned char)(previous >> 8);
            n++;
        }
    }
    return 2 * n;
}
