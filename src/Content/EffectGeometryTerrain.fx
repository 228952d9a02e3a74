/*
 * "terrain": lit, textured ground geometry; the model shader (Geometry.fxh).
 */
#include "Geometry.fxh"

TECHNIQUE(Terrain, GeometryVS, GeometryPS)
