/*
 * Builds a skinned, morph-capable Unity object from a PMX model's bytes in one forward pass.
 * LoadPmx reads the header, vertices, face indices, textures, materials, bones, morphs, display
 * frames, rigid bodies and joints in stream order: each section starts where the previous one
 * ended, and the header's index sizes decide how later indices are read. It fills an MMDModel
 * component with mesh data, materials, a bone hierarchy with pivot objects, IK chains and
 * inherited transforms. It also builds a float texture of vertex morph offsets, which materials
 * receive and which the mesh addresses through uv2. Failed checks before the rigid body section
 * log a message and return null; checks from there on return the model built so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;


namespace QuavoTo {
public class MMDLoader
{
    /// <summary>
    /// Vertex morph data kept until the morph texture is built. idx is the morph's position in
    /// m_morphs, and ind and pos are parallel arrays of vertex indices and their displacements,
    /// with one entry per morph element.
    /// </summary>
    private class VMorphData
    {
        public int        idx;
        public int[]      ind;
        public Vector3[]  pos;
    };
    /// <summary>
    /// One link of an IK chain as read. limitFrom and limitTo are read only when hasLimit is set
    /// and otherwise stay zero.
    /// </summary>
    private class IKLink
    {
        public int     idx;
        public bool    hasLimit;
        public Vector3 limitFrom;
        public Vector3 limitTo;
    };
    /// <summary>
    /// targetIdx is the bone that carries the IK flag and effIdx is the bone index read after it.
    /// Both become transforms in MMDModel.IK.
    /// </summary>
    private class IKData
    {
        public int     targetIdx;
        public int     effIdx;
        public int     iterations;
        public float   fact;
        public IKLink[] links;
    };
    /// <summary>
    /// dstIdx is the bone that declared the record, srcIdx is the bone read from its data, k is the
    /// factor, and pos and rot come from flag bits 0x0200 and 0x0100.
    /// </summary>
    private class InheritTransform
    {
        public int    srcIdx;
        public int    dstIdx;
        public float  k;
        public bool   pos;
        public bool   rot;
    };
    /// <summary>
    /// Filled from the stream in a different order than declared here; size is read before pos and
    /// rot.
    /// </summary>
    private class RigidBody
    {
        public string           name;
        public int              bone;
        public byte             collisionGroup;
        public ushort           collisionMask;
        public RigidShapeType   type;
        public Vector3          pos;
        public Vector3          rot;
        public Vector3          size;
        public float            velAttenuation;
        public float            rotAttenuation;
        public float            mass;
        public float            restriction;
        public float            friction;
        public RigidKinematicState kinematicState;
    };
    private struct Joint {
        public string  name;
        public int     rigidSrc;
        public int     rigidDst;
        public Vector3 pos;
        public Vector3 posMin;
        public Vector3 posMax;
        public Vector3 posSpring;
        public Vector3 rot;
        public Vector3 rotMin;
        public Vector3 rotMax;
        public Vector3 rotSpring;
    };

    /// <summary>
    /// Values are cast straight from a byte, so the declaration order must match the file: 0
    /// Sphere, 1 Box, 2 Capsule.
    /// </summary>
    private enum RigidShapeType
    {
        Sphere,
        Box,
        Capsule,
    };

    private enum RigidKinematicState
    {
        Static,
        Dynamic,
        Aligned,
    };

    /// <summary>
    /// Cast from the morph type byte, so the order sets the codes, 0 Group through 8 Material.
    /// Codes not listed reach the default branch and end the load.
    /// </summary>
    private enum MorphType{
        Group,
        Vertex,
        Bone,
        UV0,
        UV1,
        UV2,
        UV3,
        UV4,
        Material,
    };

    /// <summary>
    /// The reads must stay in the order below, since every section begins right after the one
    /// before it and nothing records section offsets.
    /// </summary>
    static public MMDModel LoadPmx(string path)
    {
        byte[] binary = ResourcesProvider.LoadData(path);
        if( binary == null ) {
            return null;
        }
        using( BinaryReader r = new BinaryReader( new MemoryStream(binary) ) ) {
            byte[] magic = r.ReadBytes( 4 );

            if( magic[0] != 'P' || magic[1] != 'M' || magic[2] != 'X' ){
                return null;
            }

            float version = r.ReadSingle();
            if( version != 2.0f ) {
                Debug.Log("Unsupported PMX version: "+version);
                return null;
            }
            // The header block must be 8 bytes long, one byte for each of the eight settings read
            // next.
            byte headerLength = r.ReadByte();
            if( headerLength != 8 ) {
                Debug.Log("Unsupported PMX: unsuppoerted header");
                return null;
            }
            // The index sizes read here are 1, 2 or 4 bytes. addUVNum counts the extra four-float
            // UV sets that are skipped in each vertex.
            byte encoding      = r.ReadByte();
                 byte addUVNum      = r.ReadByte();
                 byte vertexIndSize = r.ReadByte();
                 byte texIndSize    = r.ReadByte();
            byte materialIndSize = r.ReadByte();
            byte boneIndSize   = r.ReadByte();
                 byte morphIndSize  = r.ReadByte();
            byte rigidIndSize  = r.ReadByte();
            
            // Only encoding 0 continues; ReadString decodes it as UTF-16 little endian.
            if( encoding > 0 ) {
                Debug.Log("Unsupported PMX: unsupported text encoding");
                return null;
            }

            // Of the four header strings, only the first is kept, and it names the root object.
            string  modelName        = ReadString(r, encoding);
                    ReadString(r, encoding);
                    ReadString(r, encoding);
                    ReadString(r, encoding);

            int vertexCount = r.ReadInt32();

            if( vertexCount == 0 ) {
                Debug.Log("Unsupported PMX: no verts found");
                return null;
            }

            // This is the minimum size of a vertex: position, normal, UV, the extra UVs, the
            // weight-type byte and the trailing float, with no bone data. With addUVNum 1 that is
            // 12+12+8+16+1+4 = 53 bytes, so 1000 vertices need at least 53000 bytes remaining.
            if( !HasBytes(r, vertexCount, 12 + 12 + 8 + addUVNum * 16 + 1 + 4) ) {
                Debug.Log("pmx load error: invalid vertex count");
                return null;
            }

            Vector3[]  verts   = new Vector3[vertexCount];
            Vector3[]  normals = new Vector3[vertexCount];
            Vector2[]  uvs     = new Vector2[vertexCount];
            
            // Each vertex gets four bone slots, stored flat. Slots that a weight type doesn't set
            // stay 0, and so do their weights in the matching Vector4.
            int[]      bones   = new int[vertexCount*4];
            Vector4[]  weights = new Vector4[vertexCount];

            // x takes each vertex's last float. y later takes the vertex's column in the morph
            // texture.
            Vector2[] morphUV  = new Vector2[vertexCount];

            for( int i = 0; i < vertexCount; ++i ) {
                verts[i]   = ReadVec3(r);
                normals[i] = ReadVec3(r);

                uvs[i].x   = r.ReadSingle();
                // V is flipped, so a stored 0.25 becomes 0.75.
                uvs[i].y   = 1.0f - r.ReadSingle();

                // Skips addUVNum sets of four floats, 16 bytes each.
                r.BaseStream.Position += addUVNum * 4 * 4;

                byte weightModel = r.ReadByte();

                switch( weightModel ) {
                // One bone with full weight.
                case 0:
                    bones[i*4]  = ReadIdx(r, boneIndSize);
                
                    weights[i].x = 1.0f;
                break;
                
                // Two bones. The second weight is the remainder, so a stored 0.3 gives weights
                // (0.3, 0.7).
                case 1:
                    bones[i*4]   = ReadIdx(r, boneIndSize);
                    bones[i*4+1] = ReadIdx(r, boneIndSize);
                    
                    weights[i].x  = r.ReadSingle();
                    weights[i].y  = 1.0f-weights[i].x;
                break;

                // Four bones with four stored weights, kept as read.
                case 2:
                    for (int j = 0; j < 4; ++j) {
                        bones[i*4+j] = ReadIdx(r, boneIndSize);
                    }
                    
                    for (int j = 0; j < 4; ++j) {
                        weights[i][j] = r.ReadSingle();
                    }
                break;

                // Read like case 1, then three three-float vectors are skipped.
                case 3:
                    bones[i*4]   = ReadIdx(r, boneIndSize);
                    bones[i*4+1] = ReadIdx(r, boneIndSize);

                    weights[i].x = r.ReadSingle();
                    weights[i].y = 1.0f-weights[i].x;

                    r.BaseStream.Position += 4 * 3 * 3; // (deg3) sdef-c, r0, r1
                break;

                default:
                    Debug.Log("pmx load error: invalid skining\n");
                    return null;
                
                }

                morphUV[i].x = r.ReadSingle();
            }

            // Gives each distinct bone index in the slots a compact id, in first-seen order. For
            // vertices with slots [5,2,0,0] and [2,7,0,0], the map is 5→0, 2→1, 0→2, 7→3. Its size
            // sets the length of the bone buffers, and its values are floats so they can go
            // straight into Color channels.
            Dictionary<int, float> boneIdMap = new Dictionary<int, float>();
            foreach(var bone in bones) {
                if( !boneIdMap.ContainsKey(bone) ) {
                    boneIdMap.Add(bone, boneIdMap.Count);
                }
            }

            // The four compact ids of each vertex are written into r, g, b and a, so the first
            // example vertex gets (0,1,2,2). The ids travel in mesh.colors and the weights in
            // mesh.tangents.
            Color[] weightIndices = new Color[vertexCount];
            for(var i = 0; i < vertexCount; ++i) {
                for (int j = 0; j < 4; ++j) {
                    weightIndices[i][j] = boneIdMap[bones[i*4+j]];
                }
            }
            
            int faceVertexCount = r.ReadInt32();
            
            // Each face entry takes at least one byte; its exact size depends on vertexIndSize
            // below.
            if( !HasBytes(r, faceVertexCount, 1) ) {
                Debug.Log("pmx load error: invalid face count");
                return null;
            }
            int[] facevertices = new int[faceVertexCount];
            // Sizes 1 and 2 are read unsigned, so indices up to 255 or 65535 stay positive.
            switch( vertexIndSize ) {
            case 1:
                for( int i = 0; i<faceVertexCount; ++i){
                   facevertices[i] = r.ReadByte();
                } 
            break;

            case 2:
                for( int i = 0; i<faceVertexCount; ++i){
                   facevertices[i] = r.ReadUInt16();
                } 
            break;

            case 4:
                for( int i = 0; i<faceVertexCount; ++i){
                   facevertices[i] = r.ReadInt32();
                } 
            break;

            default:
                Debug.Log("pmx load error: invalid index size");
                return null;
            }
            var root = (new GameObject("mmd " + modelName)).AddComponent<MMDModel>();
            var meshRenderer = root.gameObject.AddComponent<MeshRenderer>();
            var mf = root.gameObject.AddComponent<MeshFilter>();

            // Reading MeshFilter.mesh gives the filter its own mesh instance, which is cleared
            // before it is filled.
            var mesh = mf.mesh;
            mesh.Clear();
            // Four-byte indices can exceed 65535, the limit of Unity's default 16-bit index
            // format.
            if(vertexIndSize == 4) {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            mesh.vertices = verts;
            mesh.normals = normals;
            mesh.uv = uvs;
            mesh.colors = weightIndices;
            mesh.tangents = weights;

            // One position slot and one rotation slot for each compact bone id in boneIdMap.
            root.m_bonePos = new Vector4[boneIdMap.Count];
            root.m_boneRot = new Vector4[boneIdMap.Count];

            SharedTextures sharedTextures = new SharedTextures();

            int textureCount = r.ReadInt32();
            
            // Each path takes at least its four-byte length prefix.
            if( !HasBytes(r, textureCount, 4) ) {
                Debug.Log("pmx load error: invalid texture count");
                return null;
            }
            Texture2D[] textures = new Texture2D[textureCount];
            string directory = Path.GetDirectoryName(path);
            // Backslashes become slashes, and paths resolve against the model file's directory. An
            // empty path leaves its slot null, and the material code checks for that.
            for (int i = 0; i < textureCount; i++) {
                string texpath = ReadString(r, encoding).Replace('\\', '/');
                if ( texpath.Length > 0 ) {
                    textures[i] = sharedTextures.Load( Path.Combine(directory, texpath) );
                }
            }
                    
            int materialCount = r.ReadInt32();

            if( !HasBytes(r, materialCount, 4) ) {
                Debug.Log("pmx load error: invalid material count");
                return null;
            }
            Material[] materials = new Material[materialCount];
            // One submesh per material, filled in the order the materials are read.
            mesh.subMeshCount = materialCount;

            // vertOffset is the running sum of face entries used by earlier materials. With counts
            // 300 and 600, material 0 takes entries 0 to 299 and material 1 takes entries 300 to
            // 899.
            for(int mi = 0, vertOffset = 0; mi < materialCount; ++mi) {
                string matName = ReadString(r, encoding);
                ReadString(r, encoding);
                var diffuse    = ReadVec3(r);
                var diffAlpha  = r.ReadSingle();
                var specular   = ReadVec3(r);
                var specPower  = r.ReadSingle();
                // A power of zero or less turns specular off and sets the power to 1. The power is
                // then stored in the alpha of _SpecularColor.
                if( specPower <= 0.0f ) {
                    specular = new Vector4(0.0f, 0.0f, 0.0f);
                    specPower = 1.0f;
                }
                var ambient    = ReadVec3(r);

                byte culling    = r.ReadByte();
                // A vector and two floats are read and not kept.
                ReadVec3(r);
                r.ReadSingle();
                r.ReadSingle();
                int texIdx      = ReadIdx(r, texIndSize);
                int sphereTexIdx= ReadIdx(r, texIndSize);
                byte sphereMode = r.ReadByte();
                byte sharedToon = r.ReadByte();
                // When the shared flag is set, a one-byte signed number picks a common toon image.
                // Otherwise the value is a texture index of texIndSize bytes.
                int toonTexIdx  = sharedToon>0 ? r.ReadSByte() : ReadIdx(r, texIndSize);

                ReadString(r, encoding);
                int matVertexCount = r.ReadInt32();

                // Keeps the slice inside facevertices. A negative count, or one larger than the
                // entries still unused, ends the load.
                if( matVertexCount < 0 || matVertexCount > facevertices.Length - vertOffset ) {
                    Debug.Log("pmx load error: invalid material vertex count");
                    return null;
                }
                mesh.SetTriangles( Slice(facevertices, vertOffset, matVertexCount), mi );
                vertOffset += matVertexCount;

                // Each material gets a new instance of the shader named "PMX Shader".
                var mat = materials[mi] = new Material(Shader.Find("PMX Shader"));
                mat.name = matName;

                mat.SetVector("_DiffuseColor", new Vector4(diffuse.x, diffuse.y, diffuse.z, diffAlpha));
                mat.SetVector("_AmbientColor", new Vector4(ambient.x, ambient.y, ambient.z, 1.0f));
                mat.SetVector("_SpecularColor", new Vector4(specular.x, specular.y, specular.z, specPower));

                // A texture index that is out of range or points to an empty slot leaves _MainTex
                // unset. A diffuse texture that is used is set to repeat.
                if( texIdx >= 0 && texIdx < textures.Length && textures[texIdx] != null ) {
                    textures[texIdx].wrapModeU = textures[texIdx].wrapModeV = TextureWrapMode.Repeat;
                    mat.SetTexture("_MainTex", textures[texIdx]);
                }

                Texture2D toonTexture = null;
                // The shared toon index is one-based in the file name, so index 0 gives toon01.bmp
                // and index 9 gives toon10.bmp. The file beside the model is tried first, then the
                // one under mmd/toon/.
                if( sharedToon > 0 ) {
                    string commonToon = "toon" + (toonTexIdx+1).ToString("D2") + ".bmp";
                    toonTexture = sharedTextures.Load( Path.Combine(directory, commonToon) );
                    if( toonTexture == null ) {
                        toonTexture = sharedTextures.Load( "mmd/toon/" + commonToon );
                    }
                } else if( toonTexIdx >= 0 && toonTexIdx < textures.Length ) {
                    toonTexture = textures[toonTexIdx];
                }
                // Toon textures are clamped, so lookups at their edges don't wrap around.
                if( toonTexture != null ) {
                    toonTexture.wrapModeV = toonTexture.wrapModeU = TextureWrapMode.Clamp;
                    mat.SetTexture("_ToonTex", toonTexture);
                }
                
                // Sphere mode 1 sets _EnvMode to (1,0) and mode 2 sets it to (0,1). Any other
                // non-zero mode sets the texture with (0,0), and mode 0 sets nothing.
                if( sphereMode > 0 && sphereTexIdx >= 0 && sphereTexIdx < textures.Length && textures[sphereTexIdx] != null ) {
                    mat.SetTexture("_EnvTex", textures[sphereTexIdx]);
                    mat.SetVector("_EnvMode", new Vector4(sphereMode==1?1.0f:0.0f,
                                                          sphereMode==2?1.0f:0.0f));
                }

                // Bit 0 of the flags byte marks the material as double-sided, which sets _Cull to
                // 0. The other bits are not used.
                bool doubleSided = (culling&0x1) != 0;
                if( doubleSided ) {
                    mat.SetInt("_Cull", 0);
                }
            }
                    
            int boneCount = r.ReadInt32();
            if( !HasBytes(r, boneCount, 4) ) {
                Debug.Log("pmx load error: invalid bone count");
                return null;
            }
            // The bone array follows file order, so the parent, IK and inheritance indices all
            // refer into it.
            var bones_ = root.m_bones = new MMDModel.BoneData[boneCount];

            var iks = new List<IKData>();
            var inheritTransforms = new List<InheritTransform>();

            for (int i = 0; i < boneCount; ++i) {
                var bone = bones_[i] = new MMDModel.BoneData();

                bone.name = ReadString(r, encoding);

                ReadString(r, encoding);
                Vector3 bonePos = ReadVec3(r);

                // Indices are signed, so a parent of -1 means there is no parent bone and the bone
                // later hangs from the root.
                bone.parent     = ReadIdx(r, boneIndSize);
                if( bone.parent >= boneCount ) {
                    Debug.Log("pmx load error: invalid parent bone");
                    return null;
                }
                r.ReadInt32();
                // The transform starts at the file's world-space position and is parented only
                // after all bones exist.
                bone.transform  = (new GameObject(bone.name)).transform;
                bone.transform.position = bonePos;
                // Only bones that some vertex references get a buffer slot; the others keep the
                // default bufferIdx.
                if( boneIdMap.ContainsKey(i) ) {
                    bone.bufferIdx = (int)boneIdMap[i];
                }

                // The flag bits below must be tested in this order, because each set bit adds data
                // that appears in this sequence in the stream.
                var boneFlag = r.ReadUInt16();
                // Bit 0x0001 chooses between reading a bone index and reading a three-float
                // offset; neither is kept.
                if( (boneFlag & 0x0001) != 0 ) {
                    ReadIdx(r, boneIndSize);
                } else {
                    ReadVec3(r); // display pos offset
                }

                if( (boneFlag & 0x0100) != 0 || (boneFlag & 0x0200) != 0 ) {
                    var inherit = new InheritTransform();
                    inherit.srcIdx= ReadIdx(r, boneIndSize);
                    inherit.dstIdx= i;
                    inherit.k     = r.ReadSingle();
                    inherit.pos   = (boneFlag & 0x0200) != 0;
                    inherit.rot  = (boneFlag & 0x0100) != 0;
                    // A record whose source bone is out of range is read and dropped.
                    if( inherit.srcIdx >= 0 && inherit.srcIdx < boneCount ) {
                        inheritTransforms.Add(inherit);
                    }
                }
                if( (boneFlag & 0x0400) != 0 ) {
                    ReadVec3(r); // fix axis
                }
                if( (boneFlag & 0x0800) != 0 ) {
                    ReadVec3(r); // local axis x
                    ReadVec3(r); // local axis z
                }
                if( (boneFlag & 0x2000) != 0 ) {
                    r.ReadInt32();
                }
                // The IK record belongs to the bone that carries the flag, which becomes the
                // target; the bone index read next becomes eff.
                if( (boneFlag & 0x0020) != 0 ) {
                    var ik = new IKData();
                    ik.targetIdx  = i;
                    ik.effIdx     = ReadIdx(r, boneIndSize);
                    ik.iterations = r.ReadInt32();
                    ik.fact       = r.ReadSingle();
                    
                    int ikLinkCount = r.ReadInt32();

                    // Each link takes at least one byte, so ikLinkCount must fit in the remaining
                    // bytes.
                    if( ik.effIdx < 0 || ik.effIdx >= boneCount || !HasBytes(r, ikLinkCount, 1) ) {
                        Debug.Log("pmx load error: invalid ik");
                        return null;
                    }
                    ik.links = new IKLink[ikLinkCount];

                    for( int ii=0; ii < ikLinkCount; ++ii ) {
                        var link = ik.links[ii] = new IKLink();
                        link.idx      = ReadIdx(r, boneIndSize);
                        // Link bone indices must lie between 0 and boneCount-1.
                        if( link.idx < 0 || link.idx >= boneCount ) {
                            Debug.Log("pmx load error: invalid ik link");
                            return null;
                        }
                        link.hasLimit = r.ReadByte()!=0;
                        // Links without limits keep zero vectors for limitFrom and limitTo.
                        if( !link.hasLimit ) continue;

                        link.limitFrom = ReadVec3(r);
                        link.limitTo   = ReadVec3(r);
                    }

                    iks.Add(ik);
                }
            }

            // Parenting runs only after every bone exists, because a bone may name a parent that
            // comes later in the list. The saved world position is written back after SetParent.
            foreach( var bone in root.m_bones ) {
                var pos     = bone.transform.position;
                var parent  = (bone.parent < 0) ? root.transform : root.m_bones[bone.parent].transform;
                bone.transform.SetParent(parent);
                bone.transform.position = pos;
            }

            // Holds one empty transform per IK chain, named after its target bone; MMDModel.IK
            // keeps it as anim.
            Transform ikState = (new GameObject("ikstate")).transform;
            ikState.SetParent(root.transform);

            root.m_iks = new MMDModel.IK[iks.Count];
            for( int i = 0; i < iks.Count; ++i ) {
                var ik         = iks[i];
                var bik        = root.m_iks[i] = new MMDModel.IK();
                bik.target     = root.m_bones[ik.targetIdx].transform;
                bik.eff        = root.m_bones[ik.effIdx].transform;
                bik.iterations = ik.iterations;
                bik.fact       = ik.fact;
                bik.links      = new MMDModel.ikLink[ik.links.Length];

                bik.anim = new GameObject(bik.target.name).transform;
                var anim = bik.anim;
                anim.SetParent(ikState);
                for( int j = 0; j < ik.links.Length; ++j ) {
                    var link = ik.links[j];
                    var limit = link.hasLimit ? MMDModel.ikLink.LimitMode.XYZ : MMDModel.ikLink.LimitMode.No;
                    // A limited link whose y and z bounds are all within 0.001 of zero is limited
                    // on X only. For example, limits (-3,0,0) to (-0.5,0,0) give LimitMode.X.
                    if( link.hasLimit && Mathf.Abs(link.limitFrom.y) < 0.001f
                                      && Mathf.Abs(link.limitTo.y)   < 0.001f
                                      && Mathf.Abs(link.limitFrom.z) < 0.001f
                                      && Mathf.Abs(link.limitTo.z)   < 0.001f ) {
                        limit = MMDModel.ikLink.LimitMode.X;
                    }
                    
                    bik.links[j] = new MMDModel.ikLink{
                        target = root.m_bones[link.idx].transform,
                        limitMode = limit,
                        limitFrom = link.limitFrom,
                        limitTo = link.limitTo,
                    };
                }
            }

            // Puts an empty pivot between each bone and its parent: the pivot takes the bone's old
            // local position and the bone sits at local zero, so a bone at local (0,1,0) gets a
            // pivot at (0,1,0). offset is the negated bind-pose world position, taken first. The
            // parent is read before reparenting, so a pivot attaches to the parent bone's own
            // transform or to the root, never to the parent's pivot.
            foreach( var bone in root.m_bones ) {
                bone.offset = -(bone.transform.position);

                var pos = bone.transform.localPosition;
                var pivot = (new GameObject(bone.name + "__pivot")).transform;
                pivot.SetParent(bone.transform.parent);
                bone.transform.SetParent(pivot);

                bone.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                pivot.localPosition = pos;
            }

            // Source and destination become transforms here, after the pivots are in place.
            root.m_inheritTransforms = new MMDModel.InheritTransform[inheritTransforms.Count];
            for(var i = 0; i < inheritTransforms.Count; ++i) {
                var tmp = inheritTransforms[i];
                var src = root.m_bones[tmp.srcIdx].transform;
                var dst = root.m_bones[tmp.dstIdx].transform;
                root.m_inheritTransforms[i] = new MMDModel.InheritTransform {
                    src = src,
                    dst = dst,
                    pos = tmp.pos,
                    rot = tmp.rot,
                    k = tmp.k,
                };
            }

            // Each morph gets an empty child of this object, named after the morph and stored as
            // its source.
            var morphs = (new GameObject("morphs")).transform;
            morphs.SetParent(root.transform);

            var vmorphs = new List<VMorphData>();

            int morphCount = r.ReadInt32();
            if( !HasBytes(r, morphCount, 4) ) {
                Debug.Log("pmx load error: invalid morph count");
                return null;
            }
            root.m_morphs = new MMDModel.Morph[morphCount];

            for(int i = 0; i < morphCount; ++i ) {
                string morphName = ReadString(r, encoding);
                ReadString(r, encoding);
                // The byte before the type is read and not kept.
                r.ReadByte();
                byte   morphType = r.ReadByte();
                int    morphSize = r.ReadInt32();
                // Each element takes at least one byte; the real size depends on the morph type.
                if( !HasBytes(r, morphSize, 1) ) {
                    Debug.Log("pmx load error: invalid morph size");
                    return null;
                }
                switch( (MorphType)morphType ){
                // Group morph elements, each a morph index and a weight, are read and not kept.
                case MorphType.Group:
                    root.m_morphs[i] = new MMDModel.GroupMorph();
                    for( int j = 0; j < morphSize; ++j ) {
                        ReadIdx(r, morphIndSize);
                        r.ReadSingle();
                    }
                break;

                case MorphType.Vertex:
                    // For now, offset is the morph's ordinal among vertex morphs. It is scaled to
                    // a texel index once the texture layout is known.
                    root.m_morphs[i] = new MMDModel.VertexMorph{ offset = vmorphs.Count };

                    var vmorph = new VMorphData();
                    vmorph.idx = i;
                    vmorph.ind = new int[morphSize];
                    vmorph.pos = new Vector3[morphSize];

                    for( int j = 0; j < morphSize; ++j ) {
                        // Vertex indices are read unsigned, as for faces.
                        vmorph.ind[j] = ReadUIdx(r, vertexIndSize);
                        vmorph.pos[j] = ReadVec3(r);
                    }
                    vmorphs.Add(vmorph);
                break;
                
                case MorphType.UV0:
                case MorphType.UV1:
                case MorphType.UV2:
                case MorphType.UV3:
                case MorphType.UV4:
                    root.m_morphs[i] = new MMDModel.UVMorph();
                    for( int j = 0; j < morphSize; ++j ) {
                        ReadUIdx(r, vertexIndSize);
                        r.ReadSingle();
                        r.ReadSingle();
                        
                        // Eight more bytes follow the two floats, so each element is its index
                        // plus 16 bytes.
                        r.BaseStream.Position += 8;
                    }
                break;

                case MorphType.Material:
                    root.m_morphs[i] = new MMDModel.MatMorph();
                    // Material morph elements are read through their fixed layout and not kept.
                    for( int j = 0; j < morphSize; ++j ) {
                        ReadIdx(r, materialIndSize);
                        r.ReadByte();
                        ReadVec3(r);
                        r.ReadSingle();
                        ReadVec3(r);
                        r.ReadSingle();
                        ReadVec3(r);
                        ReadVec3(r);
                        r.ReadSingle();
                        r.ReadSingle();
                        r.BaseStream.Position += 16;
                        r.BaseStream.Position += 16;
                        r.BaseStream.Position += 16;
                    }
                break;
                
                case MorphType.Bone:
                    // Each bone morph element is an index, three floats and four floats, all read
                    // and not kept.
                    root.m_morphs[i] = new MMDModel.BoneMorph();
                    for( int j = 0; j < morphSize; ++j ) {
                        ReadIdx(r, boneIndSize);
                        ReadVec3(r);
                        new Vector4(r.ReadSingle(),
                                    r.ReadSingle(),
                                    r.ReadSingle(),
                                    r.ReadSingle());
                    }
                break;

                default:
                    Debug.Log("Unsupported morph type: "+morphType);
                    return null;
                }

                root.m_morphs[i].source = (new GameObject(morphName)).transform;
                root.m_morphs[i].source.SetParent(morphs);
            }

            // Gives each vertex that any vertex morph touches a column, from 1 upward in
            // first-seen order. Column 0 stays free and its texels stay zero. For morphs over
            // vertices {10,20} and {20,30}, the map is 10→1, 20→2, 30→3.
            var indexMap = new Dictionary<int, int>();
            foreach(var v in vmorphs) {
                foreach (var j in v.ind) {
                    if (!indexMap.ContainsKey(j)) {
                        indexMap.Add(j, indexMap.Count + 1);
                    }
                }
            }

            // Each vertex morph takes a run of texMorphNum texels, one per column. In the example
            // texMorphNum is 4, so two morphs need 8 texels.
            var texMorphNum = indexMap.Count + 1;
            var texWidth    = 512;
            long texelCount = (long)vmorphs.Count * texMorphNum;
            // The width doubles from 512 until its square holds every texel; 300000 texels exceed
            // 512² = 262144, which gives 1024. Reaching the device's maximum texture size while
            // still short ends the load.
            while( texelCount > (long)texWidth * texWidth ) {
                if( texWidth >= SystemInfo.maxTextureSize ) {
                    Debug.Log("pmx load error: too many vertex morphs");
                    return null;
                }
                texWidth *= 2;
            }

            // The height is the ceiling of texels divided by width, so the texture is filled row
            // by row and not square. For 300000 texels at width 1024 this gives 293. A model without
            // vertex morphs still gets one row.
            var texHeight   = (int)Math.Max(1, (texelCount + texWidth - 1) / texWidth);

            // Four floats per texel for the RGBA float texture; alpha is never written.
            float[] data = new float[texWidth*texHeight*4];
            // m_vmorphBuf gets 16 entries, and the y and z of m_vmorphCount hold the texture's
            // width and height.
            root.m_vmorphBuf = new Vector4[16];
            root.m_vmorphCount.y = texWidth;
            root.m_vmorphCount.z = texHeight;

            // Turns each vertex morph's ordinal into its first texel, so in the example the second
            // vertex morph starts at texel 4.
            foreach( var m in root.m_morphs ) {
                if( m is MMDModel.VertexMorph ) {
                    (m as MMDModel.VertexMorph).offset *= texMorphNum;
                }
            }

            { int i = 0;
            foreach( var v in vmorphs ) {
                for (int j = 0; j < v.ind.Length; ++j) {
                    var mor = v.pos[j];
                    // The float index is (morph ordinal × texMorphNum + column) × 4. Vertex 30 in
                    // the second example morph lands at (1×4+3)×4 = 28.
                    int idx = (i*texMorphNum+indexMap[v.ind[j]])*4;
                    data[idx + 0] = mor.x;
                    data[idx + 1] = mor.y;
                    data[idx + 2] = mor.z;
                }
                ++i;
            }}
            // Vertices in no vertex morph keep y = 0, which points at the zero column.
            for (int i = 0; i < vertexCount; i++) {
                int morphIndex;
                if (indexMap.TryGetValue(i, out morphIndex)) {
                    morphUV[i].y = morphIndex;
                }
            }
            // Point filtering keeps texels from blending, so each lookup returns one vertex's
            // offset exactly.
            var vmorphTexture = new Texture2D(texWidth, texHeight, TextureFormat.RGBAFloat, false){
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
            };
            // Copies the floats byte for byte, 16 bytes per texel, into the layout that
            // LoadRawTextureData expects for RGBAFloat.
            var rawData = new byte[data.Length * 4];
            Buffer.BlockCopy(data, 0, rawData, 0, rawData.Length);
            vmorphTexture.LoadRawTextureData(rawData);
            // No mipmaps are built, and the texture is marked as no longer readable from script.
            vmorphTexture.Apply(false, true);

            foreach( var mat in materials ) {
                mat.SetTexture("_VMorphTex", vmorphTexture);
            }
            
            // uv2 must be set before UploadMeshData(true), which makes the mesh data no longer
            // readable.
            mesh.uv2 = morphUV;

            mesh.UploadMeshData(true);

            meshRenderer.materials = materials;
            root.m_materials = materials;

            // Display frames are read and skipped. Each element's type byte decides whether its
            // index uses the morph index size or the bone index size.
            int displayCount = r.ReadInt32();

            for( int i = 0; i < displayCount; ++i ) {
                ReadString(r, encoding);
                ReadString(r, encoding);
                r.ReadByte();
                int  index_num = r.ReadInt32();
                for (int j = 0; j < index_num; j++)
                {
                    byte elementType = r.ReadByte();
                    ReadIdx(r, ( elementType>0 ) ? morphIndSize : boneIndSize );
                }
            }

            var rigidNum = r.ReadInt32();
            // From here on, a failed count check returns the model built so far instead of null.
            if( !HasBytes(r, rigidNum, 4) ) {
                return root;
            }
            var rigids = new RigidBody[rigidNum];
            for(int i = 0; i < rigidNum; ++i) {
                var rigid = new RigidBody();
                rigid.name           = ReadString(r, encoding);
                ReadString(r, encoding);
                rigid.bone           = ReadIdx(r, boneIndSize);
                rigid.collisionGroup = r.ReadByte();
                rigid.collisionMask  = r.ReadUInt16();
                rigid.type           = (RigidShapeType)r.ReadByte();
                rigid.size           = ReadVec3(r);
                rigid.pos            = ReadVec3(r);
                rigid.rot            = ReadVec3(r);
                rigid.mass           = r.ReadSingle();
                rigid.velAttenuation = r.ReadSingle();
                rigid.rotAttenuation = r.ReadSingle();
                rigid.restriction    = r.ReadSingle();
                rigid.friction       = r.ReadSingle();
                rigid.kinematicState = (RigidKinematicState)r.ReadByte();
                
                rigids[i] = rigid;
            }

            var jointCount = r.ReadInt32();
            if( !HasBytes(r, jointCount, 4) ) {
                return root;
            }
            var joints = new Joint[jointCount];
            for( int i = 0; i < jointCount; ++i ) {
                var joint = new Joint();
                joint.name     = ReadString(r, encoding);
                ReadString(r, encoding);
                var jointType  = r.ReadByte();
                // Any joint type other than 0 stops reading and returns the model.
                if(  jointType != 0 ) {
                    // 未対応のジョイントタイプだったとき
                    return root;
                }
                joint.rigidSrc  = ReadIdx(r, rigidIndSize);
                joint.rigidDst  = ReadIdx(r, rigidIndSize);
                joint.pos       = ReadVec3(r);
                joint.rot       = ReadVec3(r);
                joint.posMin    = ReadVec3(r);
                joint.posMax    = ReadVec3(r);
                joint.rotMin    = ReadVec3(r);
                joint.rotMax    = ReadVec3(r);
                joint.posSpring = ReadVec3(r);
                joint.rotSpring = ReadVec3(r);
                
                joints[i]       = joint;
            }

            return root;
        }
    }

    static private Vector3 ReadVec3(BinaryReader r)
    {
        Vector3 v = new Vector3();
        v.x = r.ReadSingle();
        v.y = r.ReadSingle();
        v.z = r.ReadSingle();
        return v;
    }
    /// <summary>
    /// The reads are signed, so a stored -1 meaning no index stays -1 at every size. A size other
    /// than 1, 2 or 4 returns 0 and consumes no bytes.
    /// </summary>
    static private int ReadIdx(BinaryReader r, int size)
    {
        switch(size){
        case 1:
            return r.ReadSByte();
        case 2:
            return r.ReadInt16();
        case 4:
            return r.ReadInt32();
        }
        return 0;
    }
    /// <summary>
    /// Sizes 1 and 2 are read unsigned, so vertex indices reach 255 or 65535; size 4 is read as a
    /// signed int. Other sizes return 0 without reading anything.
    /// </summary>
    static private int ReadUIdx(BinaryReader r, int size)
    {
        switch(size){
        case 1:
            return r.ReadByte();
        case 2:
            return r.ReadUInt16();
        case 4:
            return r.ReadInt32();
        }
        return 0;
    }
    /// <summary>
    /// Reads an int32 byte length, then decodes that many bytes as UTF-16 little endian. A length
    /// of zero or less gives an empty string, and a length past the end is cut to the bytes that
    /// remain.
    /// </summary>
    static private string ReadString(BinaryReader r, int encoding)
    {
        int len = r.ReadInt32();
        if( len <= 0 ) {
            return string.Empty;
        }
        
        long remaining = r.BaseStream.Length - r.BaseStream.Position;
        return Encoding.Unicode.GetString(r.ReadBytes((int)Math.Min(len, remaining)));
    }

    /// <summary>
    /// True when count is non-negative and count elements of elementSize bytes fit in the rest of
    /// the stream. The long parameters keep the product from overflowing int, so 600 million
    /// elements of 4 bytes come to 2.4 billion.
    /// </summary>
    static private bool HasBytes(BinaryReader r, long count, long elementSize)
    {
        return count >= 0 && count * elementSize <= r.BaseStream.Length - r.BaseStream.Position;
    }

    /// <summary>
    /// Copies length elements starting at offset into a new array; the caller keeps the range
    /// within bounds.
    /// </summary>
    static private T[] Slice<T>(T[] source, int offset, int length)
    {
        var slice = new T[length];
        Array.Copy(source, offset, slice, 0, length);
        return slice;
    }
}
}
