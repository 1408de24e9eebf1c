/* Replacement for the mod's native TextReshaping.dll. Arabic letters take their joined
   presentation forms through libfribidi; then each run of left-to-right letters and digits is
   reversed in place, so the plugin's later reversal of the whole text leaves it reading left to
   right. Every other character stays where it is. */
#include <stdint.h>
#include <stdlib.h>
#include <fribidi.h>

static int is_ltr(FriBidiCharType type)
{
    return type == FRIBIDI_TYPE_LTR || type == FRIBIDI_TYPE_EN || type == FRIBIDI_TYPE_AN;
}

uint16_t *ProcessMixedText(const uint16_t *input)
{
    size_t units = 0;
    while (input[units])
        units++;

    FriBidiChar *text = malloc((units + 1) * sizeof *text);
    FriBidiCharType *types = malloc((units + 1) * sizeof *types);
    FriBidiLevel *levels = malloc((units + 1) * sizeof *levels);
    FriBidiArabicProp *props = malloc((units + 1) * sizeof *props);

    /* UTF-16 to code points, surrogate pairs joined. */
    FriBidiStrIndex len = 0;
    for (size_t i = 0; i < units; i++)
    {
        uint32_t c = input[i];
        if (c >= 0xD800 && c < 0xDC00 && input[i + 1] >= 0xDC00 && input[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (input[++i] - 0xDC00);
        text[len++] = c;
    }

    fribidi_get_bidi_types(text, len, types);
    fribidi_get_joining_types(text, len, props);
    for (FriBidiStrIndex i = 0; i < len; i++)
        levels[i] = 1;
    fribidi_join_arabic(types, len, levels, props);
    fribidi_shape(FRIBIDI_FLAGS_DEFAULT | FRIBIDI_FLAGS_ARABIC, levels, len, props, text);

    /* A lam-alef ligature leaves U+FEFF where the alef was; a real U+FEFF in the input is BN. */
    FriBidiStrIndex n = 0;
    for (FriBidiStrIndex i = 0; i < len; i++)
    {
        if (text[i] == FRIBIDI_CHAR_FILL && types[i] != FRIBIDI_TYPE_BN)
            continue;
        text[n] = text[i];
        types[n++] = types[i];
    }

    /* Each left-to-right run, single spaces between its letters included, reversed in place. */
    for (FriBidiStrIndex i = 0; i < n; i++)
    {
        if (!is_ltr(types[i]))
            continue;
        FriBidiStrIndex end = i + 1;
        while (end < n && (is_ltr(types[end]) || (text[end] == ' ' && end + 1 < n && is_ltr(types[end + 1]))))
            end++;
        for (FriBidiStrIndex a = i, b = end - 1; a < b; a++, b--)
        {
            FriBidiChar c = text[a];
            text[a] = text[b];
            text[b] = c;
        }
        i = end - 1;
    }

    /* Back to UTF-16, NUL-ended. */
    uint16_t *output = malloc((2 * n + 1) * sizeof *output);
    size_t out = 0;
    for (FriBidiStrIndex i = 0; i < n; i++)
    {
        uint32_t c = text[i];
        if (c >= 0x10000)
        {
            output[out++] = 0xD800 + ((c - 0x10000) >> 10);
            output[out++] = 0xDC00 + ((c - 0x10000) & 0x3FF);
        }
        else
            output[out++] = c;
    }
    output[out] = 0;

    free(text);
    free(types);
    free(levels);
    free(props);
    return output;
}

void FreeNativeString(uint16_t *ptr)
{
    free(ptr);
}
