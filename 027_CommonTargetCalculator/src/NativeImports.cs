// NalNl1Imports and NalNl2Imports, the calls into the native NAL-NL1 (NALNL1v150.dll) and NAL-NL2
// (NAL-NL2.dll) libraries, are the static classes of the NalEngine stand-in.
global using NalEngine;
