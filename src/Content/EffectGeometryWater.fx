/*
 * "water": lit, textured water geometry; the model shader (Geometry.fxh).
 */
#include "Geometry.fxh"

TECHNIQUE(Water, GeometryVS, GeometryPS)
