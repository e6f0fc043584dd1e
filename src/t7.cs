/*
 * Builds a small class hierarchy and an abstract Dispatcher whose protected overloads each print a
 * label. Main gets an instance from MultiMethods.Activator, calls the abstract Dispatch with two
 * argument pairs, prints any exception message, and then calls SaveModule.
 */
using System;
using MultiMethods;

public class One
{
    public One()
    {
    }
}

public class Two : One
{
    public Two()
    {
    }
}

public class Derivative : One
{
    public Derivative()
    {
    }
}

public abstract class Dispatcher
{
    [MultiMethod(ArgumentPriority.First)]
    public abstract void Dispatch(One first, One second);

    protected void Dispatch(One first, Two second)
    {
        Console.WriteLine("foo(One, Two)");
    }

    protected void Dispatch(Two first, One second)
    {
        Console.WriteLine("foo(Two, One)");
    }

    protected void Dispatch(One first, Derivative second)
    {
        Console.WriteLine("foo(One, A)");
    }
}

class Test
{
    public static void Main(string[] args)
    {
        // Dispatcher is abstract, so new cannot create it, and the instance comes from the
        // library's activator.
        Dispatcher dispatcher = (Dispatcher)MultiMethods.Activator.CreateInstance(typeof(Dispatcher));

        try
        {
            // Both the (One, Two) and (Two, One) overloads accept two Two arguments.
            dispatcher.Dispatch(new Two(), new Two());
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }

        try
        {
            // Of the protected overloads, only (One, Derivative) accepts these arguments.
            dispatcher.Dispatch(new Derivative(), new Derivative());
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }

        MultiMethods.Activator.SaveModule();
    }
}
