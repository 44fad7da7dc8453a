// The decompiled C++/CLI code calls the DSL engine's C functions unqualified, as members of <Module>;
// they are the static members of DSLmioCalls in the DslEngine stand-in.
global using static DSL.DSLmioCalls;
