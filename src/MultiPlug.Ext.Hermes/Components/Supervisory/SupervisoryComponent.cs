/*
 * Declares an internal class with no members or behaviour.
 */
namespace MultiPlug.Ext.Hermes.Components.Supervisory
{
    class SupervisoryComponent
    {
    }
}
