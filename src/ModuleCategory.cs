 public enum ModuleCategory
{
    MajorModule,
    MinorModule_Support,
    MinorModule_Offense,
    MinorModule_Debuff,
    SpecialModule,
}
