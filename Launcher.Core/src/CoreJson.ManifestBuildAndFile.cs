#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CS8669 // Annotation for nullable reference types should only be used in code within a '#nullable' annotations context

namespace Launcher.Core
{
    using global::Launcher.Core;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    internal sealed partial class CoreJson : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static JsonPropertyInfo[] ManifestBuildPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.ManifestBuild),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.ManifestBuild)obj).Commit,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Commit",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.ManifestBuild).GetProperty("Commit", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<Type>(), null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.ManifestBuild),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.ManifestBuild)obj).Dirty,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Dirty",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.ManifestBuild).GetProperty("Dirty", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(bool), System.Array.Empty<Type>(), null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            return properties;
        }

        private void ManifestBuildSerializeHandler(Utf8JsonWriter writer, global::Launcher.Core.ManifestBuild? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            var __value__commit = value.Commit;
            if (__value__commit != null)
            {
                writer.WriteString(PropName_commit, __value__commit);
            }
            writer.WriteBoolean(PropName_dirty, value.Dirty);

            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[] ManifestBuildCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "Commit",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Dirty",
                ParameterType = typeof(bool),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// The JsonTypeInfo for global::Launcher.Core.ManifestFile.
        /// </summary>
        public JsonTypeInfo<global::Launcher.Core.ManifestFile> ManifestFile
        {
            get => _ManifestFile ??= (JsonTypeInfo<global::Launcher.Core.ManifestFile>)Options.GetTypeInfo(typeof(global::Launcher.Core.ManifestFile));
        }

        private JsonTypeInfo<global::Launcher.Core.ManifestFile> Create_ManifestFile(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Launcher.Core.ManifestFile>(options, out JsonTypeInfo<global::Launcher.Core.ManifestFile> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Launcher.Core.ManifestFile>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Launcher.Core.ManifestFile() { Path = (string)args[0], Size = (long)args[1], Sha256 = (string)args[2], Once = (bool)args[3] },
                    PropertyMetadataInitializer = _ => ManifestFilePropInit(options),
                    ConstructorParameterMetadataInitializer = ManifestFileCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Launcher.Core.ManifestFile).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, System.Array.Empty<Type>(), null),
                    SerializeHandler = ManifestFileSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] ManifestFilePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[4];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.ManifestFile),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.ManifestFile)obj).Path,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Path",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.ManifestFile).GetProperty("Path", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<Type>(), null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.ManifestFile),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.ManifestFile)obj).Size,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Size",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.ManifestFile).GetProperty("Size", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(long), System.Array.Empty<Type>(), null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.ManifestFile),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.ManifestFile)obj).Sha256,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Sha256",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.ManifestFile).GetProperty("Sha256", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<Type>(), null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Launcher.Core.ManifestFile),
                Converter = null,
                Getter = static obj => ((global::Launcher.Core.ManifestFile)obj).Once,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Once",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Launcher.Core.ManifestFile).GetProperty("Once", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(bool), System.Array.Empty<Type>(), null),
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            return properties;
        }

        private void ManifestFileSerializeHandler(Utf8JsonWriter writer, global::Launcher.Core.ManifestFile? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            var __value__path = value.Path;
            if (__value__path != null)
            {
                writer.WriteString(PropName_path, __value__path);
            }
            writer.WriteNumber(PropName_size, value.Size);
            var __value__sha256 = value.Sha256;
            if (__value__sha256 != null)
            {
                writer.WriteString(PropName_sha256, __value__sha256);
            }
            writer.WriteBoolean(PropName_once, value.Once);

            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[] ManifestFileCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "Path",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Size",
                ParameterType = typeof(long),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Sha256",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Once",
                ParameterType = typeof(bool),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// The JsonTypeInfo for global::Launcher.Core.PerfFile.
        /// </summary>
        public JsonTypeInfo<global::Launcher.Core.PerfFile> PerfFile
        {
            get => _PerfFile ??= (JsonTypeInfo<global::Launcher.Core.PerfFile>)Options.GetTypeInfo(typeof(global::Launcher.Core.PerfFile));
        }

        private JsonTypeInfo<global::Launcher.Core.PerfFile> Create_PerfFile(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Launcher.Core.PerfFile>(options, out JsonTypeInfo<global::Launcher.Core.PerfFile> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Launcher.Core.PerfFile>
                {
                    ObjectCreator = static () => new global::Launcher.Core.PerfFile(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => PerfFilePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Launcher.Core.PerfFile).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, System.Array.Empty<Type>(), null),
                    SerializeHandler = PerfFileSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
