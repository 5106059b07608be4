using System;
using System.Threading;

namespace ParameterLoadingUtility
{
  /// <summary>
  /// A value set from any thread; the change handler runs on the given UI context.
  /// </summary>
  public class UiValue<T>
  {
    private readonly Action<T> changed;

    public UiValue(Action<T> changed)
    {
      this.changed = changed;
    }

    public T Value { get; private set; }

    public void Set(T value, SynchronizationContext context)
    {
      Value = value;
      if (changed != null)
      {
        context.Send(state => changed(value), null);
      }
    }
  }
}
