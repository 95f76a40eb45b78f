/*
 * Copies a content package tree between the local model and the server proxy types, in both
 * directions, level by level: package, then objects and relations, then object types, then
 * packets, then packet data, then the compression enum. Each level has a ToProxyObject and a
 * FromProxyObject overload that returns null for null input and otherwise builds a new node,
 * converting child arrays element by element. Only the two package overloads are public; the
 * others are helpers picked by overload resolution on the argument type. No state is kept between
 * calls, and the payload byte array is assigned by reference, so each result shares its payload
 * array with its source.
 */
namespace Connectivity.Library.Common.ContentCenter.Objects.ContentPackage
{
    public class PackageMarshaler
    {
        /// <summary>
        /// The private constructor stops the type from being instantiated, since every member is
        /// static.
        /// </summary>
        private PackageMarshaler() { }

        /// <summary>
        /// Builds a proxy package from a local one. A null Objects or Relations array leaves the
        /// matching proxy field unassigned rather than empty, so a missing array stays missing on
        /// the other side.
        /// </summary>
        public static CCServerProxies.Content.Package ToProxyObject(Package svcPackage)
        {
            if (svcPackage == null)
                return null;

            CCServerProxies.Content.Package proxyPackage = new CCServerProxies.Content.Package();

            if (svcPackage.Objects != null)
            {
                // The output array has the same length and order as the input. A null element
                // becomes a null entry at the same index, because the element converter returns
                // null for null.
                CCServerProxies.Content.PackageObject[] objs = new CCServerProxies.Content.PackageObject[svcPackage.Objects.Length];
                for (int i = 0; i < svcPackage.Objects.Length; i++)
                {
                    objs[i] = ToProxyObject(svcPackage.Objects[i]);
                }
                proxyPackage.@object = objs;
            }

            if (svcPackage.Relations != null)
            {
                CCServerProxies.Content.ObjectRelation[] relations = new CCServerProxies.Content.ObjectRelation[svcPackage.Relations.Length];
                for (int i = 0; i < svcPackage.Relations.Length; i++)
                {
                    relations[i] = ToProxyObject(svcPackage.Relations[i]);
                }
                proxyPackage.relation = relations;
            }

            return proxyPackage;
        }

        /// <summary>
        /// Copies the object id and converts each type in order; a null ObjectTypes array leaves
        /// the proxy type field unassigned.
        /// </summary>
        static CCServerProxies.Content.PackageObject ToProxyObject(PackageObject serviceObject)
        {
            if (serviceObject == null)
                return null;

            CCServerProxies.Content.PackageObject proxyObject = new CCServerProxies.Content.PackageObject();
            proxyObject.objectid = serviceObject.Object_ID;

            if (serviceObject.ObjectTypes != null)
            {
                CCServerProxies.Content.PackageObjectType[] types = new CCServerProxies.Content.PackageObjectType[serviceObject.ObjectTypes.Length];
                for (int i = 0; i < serviceObject.ObjectTypes.Length; i++)
                {
                    types[i] = ToProxyObject(serviceObject.ObjectTypes[i]);
                }
                proxyObject.type = types;
            }

            return proxyObject;
        }

        static CCServerProxies.Content.ObjectRelation ToProxyObject(ObjectRelation serviceObject)
        {
            if (serviceObject == null)
                return null;

            // A relation is flat: the name, the namespace and the two object ids are copied field
            // by field, with no lookup of the related objects in the package.
            return new CCServerProxies.Content.ObjectRelation()
            {
                name = serviceObject.RelationName,
                @namespace = serviceObject.RelationNamespace,
                objecta = serviceObject.Object_A,
                objectb = serviceObject.Object_B
            };
        }

        /// <summary>
        /// Copies name, namespace and revision, then converts each packet in order; a null Packets
        /// array leaves the proxy packet field unassigned.
        /// </summary>
        static CCServerProxies.Content.PackageObjectType ToProxyObject(PackageObjectType serviceObject)
        {
            if (serviceObject == null)
                return null;

            CCServerProxies.Content.PackageObjectType proxyObject = new CCServerProxies.Content.PackageObjectType();
            proxyObject.name = serviceObject.TypeName;
            proxyObject.@namespace = serviceObject.TypeNamespace;
            proxyObject.revision = serviceObject.TypeRevision;

            if (serviceObject.Packets != null)
            {
                CCServerProxies.Content.PackagePacket[] packets = new CCServerProxies.Content.PackagePacket[serviceObject.Packets.Length];
                for (int i = 0; i < serviceObject.Packets.Length; i++)
                {
                    packets[i] = ToProxyObject(serviceObject.Packets[i]);
                }
                proxyObject.packet = packets;
            }

            return proxyObject;
        }

        static CCServerProxies.Content.PackagePacket ToProxyObject(PackagePacket serviceObject)
        {
            if (serviceObject == null)
                return null;

            // The data converter is called even when Data is null and then yields null, so a
            // packet without data maps to a proxy packet with null data.
            return new CCServerProxies.Content.PackagePacket()
            {
                aspect = serviceObject.PacketAspect,
                @namespace = serviceObject.PacketNamespace,
                index = serviceObject.PacketIndex,
                data = ToProxyObject(serviceObject.Data)
            };
        }

        static CCServerProxies.Content.PackagePacketData ToProxyObject(PackagePacketData serviceObject)
        {
            if (serviceObject == null)
                return null;

            // Value is assigned by reference, so the proxy and the local data share one byte
            // array, and a change to its bytes through either side shows in both.
            return new CCServerProxies.Content.PackagePacketData()
            {
                format = serviceObject.Format,
                schema = serviceObject.Schema,
                sizeuncompressed = serviceObject.UncompressedSize,
                Value = serviceObject.Value,
                compression = ToProxyValue(serviceObject.Compression)
            };
            
        }

        /// <summary>
        /// Maps by member name. Any value other than Deflate, Implode and None becomes the proxy's
        /// Unknown, so an unmatched value never throws.
        /// </summary>
        static CCServerProxies.Content.DataCompressionMethods ToProxyValue(DataCompressionMethods serviceValue)
        {
            switch (serviceValue)
            {
                case DataCompressionMethods.CompressionMethodDeflate:
                    return CCServerProxies.Content.DataCompressionMethods.CompressionMethodDeflate;
                case DataCompressionMethods.CompressionMethodImplode:
                    return CCServerProxies.Content.DataCompressionMethods.CompressionMethodImplode;
                case DataCompressionMethods.CompressionMethodNone:
                    return CCServerProxies.Content.DataCompressionMethods.CompressionMethodNone;
                default:
                    return CCServerProxies.Content.DataCompressionMethods.CompressionMethodUnknown;
            }
        }

        /// <summary>
        /// Reverse of the public ToProxyObject: builds a local package from a proxy one, leaving
        /// null arrays unassigned and keeping null elements as null entries in place.
        /// </summary>
        public static Package FromProxyObject(CCServerProxies.Content.Package proxyPackage)
        {
            if (proxyPackage == null)
                return null;

            Package svcPackage = new Package();

            if (proxyPackage.@object != null)
            {
                PackageObject[] objs = new PackageObject[proxyPackage.@object.Length];
                for (int i = 0; i < proxyPackage.@object.Length; i++)
                {
                    objs[i] = FromProxyObject(proxyPackage.@object[i]);
                }
                svcPackage.Objects = objs;
            }

            if (proxyPackage.relation != null)
            {
                ObjectRelation[] relations = new ObjectRelation[proxyPackage.relation.Length];
                for (int i = 0; i < proxyPackage.relation.Length; i++)
                {
                    relations[i] = FromProxyObject(proxyPackage.relation[i]);
                }
                svcPackage.Relations = relations;
            }

            return svcPackage;
        }

        /// <summary>
        /// Copies the object id and converts each proxy type in order; a null type array leaves
        /// ObjectTypes unassigned.
        /// </summary>
        static PackageObject FromProxyObject(CCServerProxies.Content.PackageObject proxyObject)
        {
            if (proxyObject == null)
                return null;

            PackageObject svcObject = new PackageObject();
            svcObject.Object_ID = proxyObject.objectid;

            if (proxyObject.type != null)
            {
                PackageObjectType[] types = new PackageObjectType[proxyObject.type.Length];
                for (int i = 0; i < proxyObject.type.Length; i++)
                {
                    types[i] = FromProxyObject(proxyObject.type[i]);
                }
                svcObject.ObjectTypes = types;
            }

            return svcObject;
        }

        static ObjectRelation FromProxyObject(CCServerProxies.Content.ObjectRelation proxyObject)
        {
            if (proxyObject == null)
                return null;

            return new ObjectRelation()
            {
                RelationName = proxyObject.name,
                RelationNamespace = proxyObject.@namespace,
                Object_A = proxyObject.objecta,
                Object_B = proxyObject.objectb
            };
        }

        /// <summary>
        /// Copies name, namespace and revision, then converts each proxy packet in order; a null
        /// packet array leaves Packets unassigned.
        /// </summary>
        static PackageObjectType FromProxyObject(CCServerProxies.Content.PackageObjectType proxyObject)
        {
            if (proxyObject == null)
                return null;

            PackageObjectType svcObject = new PackageObjectType();
            svcObject.TypeName = proxyObject.name;
            svcObject.TypeNamespace = proxyObject.@namespace;
            svcObject.TypeRevision = proxyObject.revision;

            if (proxyObject.packet != null)
            {
                PackagePacket[] packets = new PackagePacket[proxyObject.packet.Length];
                for (int i = 0; i < proxyObject.packet.Length; i++)
                {
                    packets[i] = FromProxyObject(proxyObject.packet[i]);
                }
                svcObject.Packets = packets;
            }

            return svcObject;
        }

        static PackagePacket FromProxyObject(CCServerProxies.Content.PackagePacket proxyObject)
        {
            if (proxyObject == null)
                return null;

            return new PackagePacket()
            {
                PacketAspect = proxyObject.aspect,
                PacketNamespace = proxyObject.@namespace,
                PacketIndex = proxyObject.index,
                Data = FromProxyObject(proxyObject.data)
            };
        }

        static PackagePacketData FromProxyObject(CCServerProxies.Content.PackagePacketData proxyObject)
        {
            if (proxyObject == null)
                return null;

            // As in the other direction, the byte array reference is shared, not copied.
            return new PackagePacketData()
            {
                Format = proxyObject.format,
                Schema = proxyObject.schema,
                UncompressedSize = proxyObject.sizeuncompressed,
                Value = proxyObject.Value,
                Compression = FromProxyValue(proxyObject.compression)
            };

        }

        /// <summary>
        /// Inverse of ToProxyValue: values other than Deflate, Implode and None map to Unknown.
        /// </summary>
        static DataCompressionMethods FromProxyValue(CCServerProxies.Content.DataCompressionMethods proxyValue)
        {
            switch (proxyValue)
            {
                case CCServerProxies.Content.DataCompressionMethods.CompressionMethodDeflate:
                    return DataCompressionMethods.CompressionMethodDeflate;
                case CCServerProxies.Content.DataCompressionMethods.CompressionMethodImplode:
                    return DataCompressionMethods.CompressionMethodImplode;
                case CCServerProxies.Content.DataCompressionMethods.CompressionMethodNone:
                    return DataCompressionMethods.CompressionMethodNone;
                default:
                    return DataCompressionMethods.CompressionMethodUnknown;
            }
        }

    }

}
