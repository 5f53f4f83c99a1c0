/*
 * Code-analysis annotations used in this library: NotNull marks values that must not be null,
 * NotifyPropertyChangedInvocator marks the method that raises PropertyChanged. They only
 * describe the code; nothing checks them at run time.
 */
using System;

namespace Utilities.Annotations
{
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
  public sealed class NotNullAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
  {
    public NotifyPropertyChangedInvocatorAttribute() { }

    public NotifyPropertyChangedInvocatorAttribute(string parameterName)
    {
      ParameterName = parameterName;
    }

    public string ParameterName { get; private set; }
  }
}
