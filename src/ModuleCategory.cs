 /// <summary>
 /// Default aliases MajorModule, so both are 0 and MinorModule_Support starts at 1.
 /// </summary>
 public enum ModuleCategory
{
    MajorModule,
    Default = MajorModule,
    MinorModule_Support,
    MinorModule_Offense,
    MinorModule_Debuff,
    SpecialModule,
}
