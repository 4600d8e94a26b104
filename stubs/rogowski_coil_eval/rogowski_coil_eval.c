/*
 * Stand-in for rogowski_coil_eval, the Rust library that evaluates Rogowski-coil recordings, which
 * can't be had here. Built with gcc into rogowski_coil_eval.dll beside import-rust-dll-csharp.
 * Only the two functions that the program calls.
 *
 * evaluate_rogowski_data: six recordings, one per damping resistor in the order of OHMS.ohms
 * (999, 167, 200, 250, 333, 500 ohm), each of GATES values, in one row-major block. A recording
 * rings when it undershoots: its most negative value lies below -1% of its peak. Of the recordings
 * that don't ring, the one with the least damping, the largest resistor (999 the largest of all),
 * fits; its index is returned. -1: every recording rings; -2: a recording has no positive peak or
 * holds a NaN.
 */
#include <math.h>

#define RECORDINGS 6
#define GATES 200

static const int ohms[RECORDINGS] = { 999, 167, 200, 250, 333, 500 };
static const int version[3] = { 0, 1, 0 };

int evaluate_rogowski_data(const double *data)
{
    int best = -1;

    for (int row = 0; row < RECORDINGS; row++)
    {
        const double *recording = data + row * GATES;
        double peak = 0.0;
        double undershoot = 0.0;

        for (int gate = 0; gate < GATES; gate++)
        {
            if (isnan(recording[gate]))
            {
                return -2;
            }
            peak = fmax(peak, recording[gate]);
            undershoot = fmin(undershoot, recording[gate]);
        }

        if (peak <= 0.0)
        {
            return -2;
        }

        if (undershoot >= -0.01 * peak && (best < 0 || ohms[row] > ohms[best]))
        {
            best = row;
        }
    }

    return best;
}

const int *get_version(void)
{
    return version;
}
