/*
 * Abstract base for named tasks. Each subclass supplies ExecuteTask, and the Blocking flag is
 * fixed at construction.
 */
using System;

namespace BackendLibrary.Backend.TasksFolder
{
  /// <summary>
  /// Base of the engine's tasks.
  /// </summary>
  public abstract class Task
  {
    public String Name { get; private set; }
    public bool Blocking { get; private set; }

    protected Task( String name, bool blocking )
    {
      Name = name;
      Blocking = blocking;
    }

    public abstract void ExecuteTask();
  }
}
