namespace CLPrintMini
{
  using System;

  /// <summary>
  /// Tags a property as the target of the switch -name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  class CommandLineSwitchAttribute : Attribute
  {
    public CommandLineSwitchAttribute(string name, string description)
    {
      Name = name;
      Description = description;
    }

    public string Name { get; }

    public string Description { get; }
  }
}
