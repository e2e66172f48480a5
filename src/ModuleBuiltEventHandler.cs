/// <summary>
/// Delegate type of OnModuleBuilt, carrying the BluePrintConfig of the built module.
/// </summary>
public delegate void ModuleBuiltEventHandler(BluePrintConfig bpConfig);
