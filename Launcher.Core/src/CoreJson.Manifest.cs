/*
 * Gives System.Text.Json compile-time contracts for the launcher's update manifest and its build
 * record, so reading and writing them needs no runtime reflection over members. Each Create_
 * method first lets a converter registered in the options take over. Otherwise it packs a creation
 * delegate, a deferred property initializer, constructor-parameter metadata and a direct write
 * handler into one type info. Reading builds a Manifest in a single object-initializer call from
 * an argument array whose slots are described by ManifestCtorParamInit, so those positions and the
 * indexes in the creator lambda must agree. Writing runs through ManifestSerializeHandler, which
 * emits members in a fixed order and hands nested values to their own handlers.
 */
namespace Launcher.Core
{
    using global::System;
    using global::System.Buffers;
    using global::System.Collections;
    using global::System.Collections.Concurrent;
    using global::System.Collections.Generic;
    using global::System.Collections.Immutable;
    using global::System.ComponentModel;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Globalization;
    using global::System.Linq;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using global::System.Text;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Nodes;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;

    internal sealed partial class CoreJson : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the type info the serializer uses for Manifest under the given options. Whichever
        /// branch produces it, the result is stamped with this context as its origin before it is
        /// returned.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Launcher.Core.Manifest> Create_Manifest(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the options carry a converter for Manifest, the helper returns a type info that
            // wraps that converter and the whole contract below is skipped. The member metadata
            // and the write handler therefore take effect only when no such converter is
            // registered.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Launcher.Core.Manifest>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Launcher.Core.Manifest> jsonTypeInfo))
            {
                // Gathers what the metadata service needs to build an object contract: how to
                // create an instance, how to discover its properties and constructor parameters,
                // and how to write an instance directly.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Launcher.Core.Manifest> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Launcher.Core.Manifest>
                {
                    // No parameterless creator is given, so deserialization takes the
                    // parameterized path. The serializer first reads each JSON property into an
                    // argument slot and only then calls the lambda below, which sets every member
                    // in one object initializer.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Launcher.Core.Manifest(){
// Each args index equals the Position of the matching entry in ManifestCtorParamInit. For example,
// the value read for Serial sits at index 2 and is unboxed here as Int64. Reordering one list
// without the other would make these casts unbox the wrong value and throw InvalidCastException.
Format = (global::System.Int32)args[0],
Product = (global::System.String)args[1],
Serial = (global::System.Int64)args[2],
Version = (global::System.String)args[3],
Created = (global::System.DateTimeOffset)args[4],
Protocol = (global::System.Int32)args[5],
GameExe = (global::System.String)args[6],
MacGameExe = (global::System.String?)args[7],
Launcher = (global::Launcher.Core.ManifestFile?)args[8],
Files = (global::System.Collections.Generic.List<global::Launcher.Core.ManifestFile>)args[9],
Remove = (global::System.Collections.Generic.List<global::System.String>)args[10],
Build = (global::Launcher.Core.ManifestBuild?)args[11],
},
                    PropertyMetadataInitializer = _ => ManifestPropInit(options),
                    ConstructorParameterMetadataInitializer = ManifestCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = ManifestSerializeHandler,
                };

                // Combines the collected values into a live JsonTypeInfo bound to these options.
                // The property initializer is handed over as a delegate, so the property list is
                // built when the serializer asks for it rather than here.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // JsonTypeInfo.NumberHandling is nullable, so default here is null, and number
                // handling for Manifest falls back to whatever the options specify.
                jsonTypeInfo.NumberHandling = default;

            }
            // Set on both paths, including the converter-backed one, so the type info always
            // records this context as the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Describes Manifest's twelve members in declaration order. The serializer uses this
        /// array's order when it writes through metadata rather than through
        /// ManifestSerializeHandler, and it matches the order that handler uses.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ManifestPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Sized for exactly twelve entries, and each slot below is filled once. Adding a
            // member means growing this count, adding a slot, and adding a matching constructor
            // parameter and creator index.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[12];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
            {
                // Every entry shares this shape: a public, non-virtual instance property of
                // Manifest with no custom converter, no ignore condition and no renamed JSON name,
                // so its key is the CLR name subject to the options' naming policy. The getter
                // casts the boxed instance and reads the member. The setter throws because the
                // member is init-only and gets its value through the creator's object initializer
                // instead.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).Format,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Format",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty("Format", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::System.Int32), global::System.Type.EmptyTypes, modifiers: null),
            };
            // With Converter left null, the metadata service picks the Int32 converter from the
            // options when it creates this property info.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);


            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).Product,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Product",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty("Product", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Type.EmptyTypes, modifiers: null),
            };
            // Product is a plain string with no converter, so its value is written and read as a
            // JSON string as is.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            // Marks Product non-nullable for both reading and writing. With
            // RespectNullableAnnotations turned on in the options, a null Product on write or a
            // JSON null on read raises a JsonException. With it off, these flags have no effect.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            // Serial is an Int64, so a value beyond Int32 range, such as 5000000000, round-trips
            // without loss.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int64>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).Serial,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Serial",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty("Serial", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::System.Int64), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            // Version is kept as a plain string, so no version parsing or comparison happens
            // during reading or writing.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).Version,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Version",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty("Version", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            // Same non-nullable rule as Product: it bites only when the options respect nullable
            // annotations.
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            // Created is a DateTimeOffset handled by the default converter, which keeps the offset
            // alongside the clock time in ISO 8601 text.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).Created,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Created",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty("Created", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::System.DateTimeOffset), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

            // Protocol is an Int32 like Format. Both are value types, so neither can be null or
            // skipped.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).Protocol,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Protocol",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty("Protocol", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::System.Int32), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);

            // GameExe is a required, non-nullable string.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).GameExe,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "GameExe",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty(nameof(global::Launcher.Core.Manifest.GameExe), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Type.EmptyTypes, modifiers: null),
            };
            // The attribute lookup for this member names the property through nameof, which
            // resolves to the same "GameExe" text as PropertyName.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
            // Same non-nullable rule as Product for GameExe.
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            // MacGameExe is declared string?, and no nullability flags are set after it is
            // created, so null is accepted in both directions. The attribute lookup still passes
            // typeof(String) because the ? annotation has no separate runtime type.
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).MacGameExe,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "MacGameExe",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty("MacGameExe", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);

            // Launcher is an optional nested ManifestFile. Because no converter is given, its
            // contract is taken from the options when this property info is configured.
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Launcher.Core.ManifestFile?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).Launcher,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Launcher",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty("Launcher", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::Launcher.Core.ManifestFile), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);

            // Files is a List of ManifestFile. Its element contract comes from the options in the
            // same way as Launcher's.
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Launcher.Core.ManifestFile>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).Files,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Files",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty("Files", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.List<global::Launcher.Core.ManifestFile>), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info9);
            // Files is non-nullable in both directions under RespectNullableAnnotations, unlike
            // the optional Launcher and Build members.
            properties[9].IsGetNullable = false;
            properties[9].IsSetNullable = false;

            // Remove is a List of strings naming entries to be removed. It follows the same
            // non-nullable rule as Files.
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::System.String>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).Remove,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Remove",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty("Remove", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.List<global::System.String>), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info10);
            properties[10].IsGetNullable = false;
            properties[10].IsSetNullable = false;

            // Build is an optional nested ManifestBuild and is left nullable, like MacGameExe and
            // Launcher.
            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Launcher.Core.ManifestBuild?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.Manifest),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.Manifest)obj).Build,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Build",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.Manifest).GetProperty("Build", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(global::Launcher.Core.ManifestBuild), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info11);

            // All twelve slots are filled at this point, and the caller receives the array as is.
            return properties;
        }
        /// <summary>
        /// Writes a Manifest straight to the writer. Value-type members are always written.
        /// Reference-typed members are written only when non-null, so a null member is left out
        /// rather than written as JSON null. For example, with MacGameExe and Build null, the
        /// object goes Format, Product, Serial, Version, Created, Protocol, GameExe, Launcher,
        /// Files, Remove.
        /// </summary>
        private void ManifestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Launcher.Core.Manifest? value)
        {
            // A null Manifest becomes the JSON literal null instead of an empty object.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Members follow the same fixed order as the property array.
            writer.WriteStartObject();
            writer.WriteNumber(PropName_format, value.Format);
            // The pattern match both tests for null and copies the value into a local, so the
            // property getter runs once per member.
            if (value.Product is { } __value_product)
            {
                writer.WriteString(PropName_product, __value_product);
            }
            writer.WriteNumber(PropName_serial, value.Serial);
            if (value.Version is { } __value_version)
            {
                writer.WriteString(PropName_version, __value_version);
            }
            // This Utf8JsonWriter overload writes the DateTimeOffset as an ISO 8601 string that
            // includes its offset.
            writer.WriteString(PropName_created, value.Created);
            writer.WriteNumber(PropName_protocol, value.Protocol);
            if (value.GameExe is { } __value_gameExe)
            {
                writer.WriteString(PropName_gameExe, __value_gameExe);
            }
            if (value.MacGameExe is { } __value_macGameExe)
            {
                writer.WriteString(PropName_macGameExe, __value_macGameExe);
            }
            // Nested values need their property name written first, because each nested handler
            // writes only a value. The nested handler decides how the ManifestFile's own members
            // appear.
            if (value.Launcher is { } __value_launcher)
            {
                writer.WritePropertyName(PropName_launcher);
                ManifestFileSerializeHandler(writer, __value_launcher);
            }
            // Only null skips the key, so an empty Files list is still written, as an empty JSON
            // array.
            if (value.Files is { } __value_files)
            {
                writer.WritePropertyName(PropName_files);
                ListManifestFileSerializeHandler(writer, __value_files);
            }
            // Remove follows the same rule: null omits the key, and an empty list writes an empty
            // array.
            if (value.Remove is { } __value_remove)
            {
                writer.WritePropertyName(PropName_remove);
                ListStringSerializeHandler(writer, __value_remove);
            }
            // Build is written last through its own handler, and only when present.
            if (value.Build is { } __value_build)
            {
                writer.WritePropertyName(PropName_build);
                ManifestBuildSerializeHandler(writer, __value_build);
            }
            // Closes the object opened at the start. Each path through the handler opens and
            // closes exactly one object.
            writer.WriteEndObject();
        }
        /// <summary>
        /// Lists the twelve slots the creator lambda reads, in the same order. IsMemberInitializer
        /// marks each slot as a property set through the object initializer rather than as a real
        /// constructor argument. The Name ties a JSON key to its slot.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ManifestCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // The Format slot is position 0, matching args[0] in the creator, and it is
                // non-nullable because Int32 is a value type.
                Name = "Format",
                ParameterType = typeof(global::System.Int32),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Product",
                ParameterType = typeof(global::System.String),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Serial",
                ParameterType = typeof(global::System.Int64),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Version",
                ParameterType = typeof(global::System.String),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Created",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Protocol",
                ParameterType = typeof(global::System.Int32),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "GameExe",
                ParameterType = typeof(global::System.String),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // MacGameExe is the first slot marked IsNullable, matching its string?
                // declaration. ParameterType is still plain String.
                Name = "MacGameExe",
                ParameterType = typeof(global::System.String),
                Position = 7,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // Launcher is nullable, so a JSON null or a missing Launcher key is a valid way to
                // have no launcher entry.
                Name = "Launcher",
                ParameterType = typeof(global::Launcher.Core.ManifestFile),
                Position = 8,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // Files is marked non-nullable, in line with the IsGetNullable and IsSetNullable
                // flags on its property.
                Name = "Files",
                ParameterType = typeof(global::System.Collections.Generic.List<global::Launcher.Core.ManifestFile>),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Remove",
                ParameterType = typeof(global::System.Collections.Generic.List<global::System.String>),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // The final slot, position 11, matches the last index read by the creator,
                // args[11].
                Name = "Build",
                ParameterType = typeof(global::Launcher.Core.ManifestBuild),
                Position = 11,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Launcher.Core.ManifestBuild> ManifestBuild
        {
            // The first access asks the context's options for ManifestBuild's type info and stores
            // it in the backing field. Later accesses return the stored instance without asking
            // the options again.
            get => _ManifestBuild ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Launcher.Core.ManifestBuild>)Options.GetTypeInfo(typeof(global::Launcher.Core.ManifestBuild));
        }

        /// <summary>
        /// Follows the same pattern as Create_Manifest for ManifestBuild, which has two members: a
        /// nullable Commit string and a Dirty flag.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Launcher.Core.ManifestBuild> Create_ManifestBuild(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter for ManifestBuild registered in the options takes precedence here too,
            // and then the generated metadata below is not used.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Launcher.Core.ManifestBuild>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Launcher.Core.ManifestBuild> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Launcher.Core.ManifestBuild> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Launcher.Core.ManifestBuild>
                {
                    // With no parameterless creator, reading ManifestBuild also collects values
                    // into an argument array before building the object.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Launcher.Core.ManifestBuild(){
// Index 0 is Commit, which may be null, and index 1 is Dirty, which unboxes as Boolean. These
// indexes must match the Positions given by ManifestBuildCtorParamInit.
Commit = (global::System.String?)args[0],
Dirty = (global::System.Boolean)args[1],
},
                    PropertyMetadataInitializer = _ => ManifestBuildPropInit(options),
                    ConstructorParameterMetadataInitializer = ManifestBuildCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Launcher.Core.ManifestBuild).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = ManifestBuildSerializeHandler,
                };

                // The ManifestBuild property list is likewise built only when the serializer
                // requests it, through ManifestBuildPropInit with the captured options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;

            }
            // As for Manifest, the origin is recorded on both the converter path and the generated
            // path.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
