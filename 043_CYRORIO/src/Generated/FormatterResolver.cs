/*
 * Supplies MessagePack formatters for the types listed in its lookup table, which here holds only
 * TaskData. GetFormatter reads a per-type generic cache whose static constructor asks
 * FormatterLookup once for each type, so listed types get a new formatter and others get null.
 * TaskDataFormatter writes a TaskData as a two-entry map keyed by name and reads such a map back.
 * It matches keys by length first and then by content, and hands the Guid and RawData values to
 * the formatters that the options' resolver supplies.
 */
using MessagePack;
using MessagePack.Formatters;
using MessagePack.Internal;
using CYRORIO.Agent.Models;
using CYRORIO.Stat.Models.Raw;
using System;
using System.Collections.Generic;

namespace Generated {
    internal class FormatterResolver : IFormatterResolver {
        private FormatterResolver() {
        }

        /// <summary>
        /// Returns null for types outside the lookup table, which tells a composite MessagePack
        /// resolver to try its next resolver.
        /// </summary>
        public IMessagePackFormatter<T> GetFormatter<T>() {
            return FormatterCache<T>.Formatter;
        }

        public static readonly IFormatterResolver Instance = new FormatterResolver();


        private static class FormatterCache<T0> {
            /// <summary>
            /// Runs once per closed type T0, so the lookup and the formatter construction happen at
            /// most once per type and every later call reuses the result.
            /// </summary>
            static FormatterCache() {
                var formatterType = FormatterLookup.CreateFormatter(typeof(T0));
                if (formatterType != null) {
                    FormatterCache<T0>.Formatter = (IMessagePackFormatter<T0>)formatterType;
                }
            }

            internal static readonly IMessagePackFormatter<T0> Formatter;
        }

        private static class FormatterLookup {
            internal static object CreateFormatter(Type type) {
                int num;
                if (TypeIndex.TryGetValue(type, out num)) {
                    switch (num) {
                        case 0:
                            return new FormatterGroup.FormatterSet.TaskDataFormatterHost.TaskDataFormatter();
                    }
                }
                return null;
            }


            /// <summary>
            /// Maps each supported type to the case number that CreateFormatter switches on; adding
            /// a type needs both an entry here and a matching case.
            /// </summary>
            private static readonly Dictionary<Type, int> TypeIndex = new Dictionary<Type, int>(1) {
                {
                    typeof(TaskData),
                    0
                }
            };
        }


        internal class FormatterGroup {
            public FormatterGroup() {
            }

            internal class FormatterSet {
                public FormatterSet() {
                }



                internal class TaskDataFormatterHost {
                    public TaskDataFormatterHost() {
                    }


                    internal sealed class TaskDataFormatter : IMessagePackFormatter<TaskData>, IMessagePackFormatter {
                        /// <summary>
                        /// Returns the key exactly as it is written to the stream, including one
                        /// leading byte before the name; a new array is built on every call.
                        /// </summary>
                        private static ReadOnlySpan<byte> InstanceIdKey() {
                            return new byte[] {
                                170,
                                73,
                                110,
                                115,
                                116,
                                97,
                                110,
                                99,
                                101,
                                73,
                                100
                            };
                        }

                        private static ReadOnlySpan<byte> RawDataKey() {
                            return new byte[] {
                                167,
                                82,
                                97,
                                119,
                                68,
                                97,
                                116,
                                97
                            };
                        }

                        public void Serialize(ref MessagePackWriter writer, TaskData value, MessagePackSerializerOptions options) {
                            if (value == null) {
                                writer.WriteNil();
                                return;
                            }
                            IFormatterResolver resolver = options.Resolver;
                            // The header count must equal the number of key/value pairs written
                            // below, here two.
                            writer.WriteMapHeader(2);
                            writer.WriteRaw(InstanceIdKey());
                            FormatterResolverExtensions.GetFormatterWithVerify<Guid>(resolver).Serialize(ref writer, value.InstanceId, options);
                            writer.WriteRaw(RawDataKey());
                            FormatterResolverExtensions.GetFormatterWithVerify<RawData>(resolver).Serialize(ref writer, value.RawData, options);
                        }

                        public TaskData Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options) {
                            if (reader.TryReadNil()) {
                                return null;
                            }
                            // DepthStep raises the reader's depth and enforces the options'
                            // nesting limit; the matching decrement follows the loop.
                            options.Security.DepthStep(ref reader);
                            IFormatterResolver resolver = options.Resolver;
                            int num = reader.ReadMapHeader();
                            // Entries missing from the map leave these defaults: a default Guid
                            // and a null RawData.
                            Guid instanceId;
                            instanceId = default;
                            RawData rawData = null;
                            // Each pass reads one key and then its value; a key that appears twice
                            // overwrites the earlier value.
                            for (int i = 0; i < num; i++) {
                                ReadOnlySpan<byte> readOnlySpan = CodeGenHelpers.ReadStringSpan(ref reader);
                                // Keys are filtered by byte length first, so at most one
                                // comparison is made per key.
                                switch (readOnlySpan.Length) {
                                    case 10:
                                        // Slice(1) drops the stored key's leading byte, so only
                                        // the name bytes are compared with the span that
                                        // ReadStringSpan returns.
                                        if (MemoryExtensions.SequenceEqual(readOnlySpan, InstanceIdKey().Slice(1))) {
                                            instanceId = FormatterResolverExtensions.GetFormatterWithVerify<Guid>(resolver).Deserialize(ref reader, options);
                                            continue;
                                        }
                                        break;
                                    case 7:
                                        // The seven-byte name is packed into a ulong by
                                        // AutomataKeyGen.GetKey and compared with a precomputed
                                        // value instead of byte by byte.
                                        if (AutomataKeyGen.GetKey(ref readOnlySpan) == 27431033850257746UL) {
                                            rawData = FormatterResolverExtensions.GetFormatterWithVerify<RawData>(resolver).Deserialize(ref reader, options);
                                            continue;
                                        }
                                        break;
                                }
                                // Unknown keys, and keys of a known length whose bytes do not
                                // match, end up here; their values are skipped so the reader stays
                                // aligned on the next key.
                                reader.Skip();
                            }
                            // The object is built after the loop, so the two entries can arrive in
                            // either order.
                            TaskData result = new TaskData(instanceId, rawData);
                            // Undoes the DepthStep increment made on entry.
                            reader.Depth--;
                            return result;
                        }
                    }
                }
            }
        }
    }
}
