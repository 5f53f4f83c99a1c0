/*
 * Maps command ids to command types by scanning the executing assembly once, then builds a fresh
 * command object by id on demand. The scan itself instantiates each class that implements
 * IInputCommand to read its CommandId, so each such class needs a public parameterless
 * constructor.
 */
using Joystick.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace InputCommands
{
    public class InputCommandFactory
    {
        private readonly Dictionary<Guid, Type> _dict = new Dictionary<Guid, Type>();
        private bool _instancesLoaded;

        private void EnsureInstancesLoaded()
        {
            if (!_instancesLoaded)
            {

                var assemblies = new List<Assembly>
                {
                    Assembly.GetExecutingAssembly()
                };

                foreach (var inputCommand in GetObjectsFor<IInputCommand>(assemblies))
                {
                    try
                    {
                        // Dictionary.Add throws on a repeated id and the exception is swallowed,
                        // so the first type found for an id is kept and later ones are dropped.
                        _dict.Add(inputCommand.CommandId, inputCommand.GetType());
                    }
                    catch (Exception)
                    {
                      
                    }
                }

                // Once this flag is set, later calls skip the scan.
                _instancesLoaded = true;
            }
        }


        public T CreateInstance<T>(Guid id)
        {
            EnsureInstancesLoaded();
            if (_dict.TryGetValue(id, out var type))
            {
                var ob = Activator.CreateInstance(type);
                if (ob is T o)
                {
                    return o;
                }
            }
            // An unknown id and a type not assignable to T both end here, which yields null for
            // reference types.
            return default(T);
        }


        IList<T> GetObjectsFor<T>(IEnumerable<Assembly> assemblies)
        {
            var baseType = typeof(T);
            return assemblies.SelectMany(assembly => assembly.GetTypes()
                .Where(p => baseType.IsAssignableFrom(p) && p.IsClass))
                .Select(type => (T)Activator.CreateInstance(type)).ToList();
        }
    }
}
