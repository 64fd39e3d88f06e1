/*
 * Empty base class that legacy OLM handlers derive from.
 */
namespace Vellavia.DuplicateDetectionPlus.OLM
{
    public class BaseOlmHandler
    {
    }

}
