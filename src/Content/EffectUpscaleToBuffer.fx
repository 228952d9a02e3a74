/*
 * "upscalebuffer": upscaling into a render target; the same shader as EffectUpscale.
 */
#include "EffectUpscale.fx"
