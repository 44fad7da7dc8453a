// The decompiled C++/CLI code calls the engine's C functions unqualified, as members of <Module>;
// they are the static members of Module1 in the NativeAudio stand-in.
global using static Module1;
