// Stand-in for Unity Excel Importer's ExcelAssetAttribute (marks a ScriptableObject that holds an imported sheet).
using System;

[AttributeUsage(AttributeTargets.Class)]
public class ExcelAssetAttribute : Attribute
{
    public string AssetPath { get; set; }
    public string ExcelName { get; set; }
    public bool LogOnImport { get; set; }
}
