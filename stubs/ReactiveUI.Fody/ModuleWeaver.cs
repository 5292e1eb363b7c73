// Replacement for ReactiveUI.Fody: the Fody weaver that turns each [Reactive] auto-property setter into
// this.RaiseAndSetIfChanged(ref backingField, value, "Name").
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace ReactiveUI.Fody
{
    public class ModuleWeaver : BaseModuleWeaver
    {
        public override IEnumerable<string> GetAssembliesForScanning() => new[] { "ReactiveUI" };

        public override bool ShouldCleanReference => false;

        public override void Execute()
        {
            var raiseAndSetIfChanged = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
                .Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));
            // Only [Reactive] setters are rewritten; ReactiveUI.Fody also weaves
            // [ObservableAsProperty] getters, which this stub leaves as they are.
            foreach (var type in ModuleDefinition.GetTypes())
            foreach (var property in type.Properties.Where(p => p.SetMethod != null
                && p.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute")))
            {
                var field = type.Fields.Single(f => f.Name == $"<{property.Name}>k__BackingField");
                var raise = new GenericInstanceMethod(raiseAndSetIfChanged);
                raise.GenericArguments.Add(type);
                raise.GenericArguments.Add(property.PropertyType);
                var body = property.SetMethod.Body;
                body.Instructions.Clear();
                var il = body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, field);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, raise);
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ret);
            }
        }
    }
}
