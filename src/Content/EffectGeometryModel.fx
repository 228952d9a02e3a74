/*
 * "model": lit, textured geometry (Geometry.fxh).
 */
#include "Geometry.fxh"

TECHNIQUE(Model, GeometryVS, GeometryPS)
