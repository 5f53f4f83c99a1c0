/*
 * An empty generic class; the only information it carries is its type argument T.
 */
namespace EventAggregator.Events
{
    public class QueryEvent<T>
    {
      
    }
}
