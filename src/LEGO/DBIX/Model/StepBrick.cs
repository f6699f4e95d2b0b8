/*
 * Builds the visible brick for a build step from a Brick's parts and its BrickDraft's assets, then
 * lets callers switch its look between normal, ghosted and flashing materials. Setup runs the
 * steps in order: Construct instantiates and places each part and dresses it with materials,
 * decorations or a sticker. CalculateBounds then merges the renderer bounds into one box, and
 * RebuildRenderers caches every renderer. The toggle methods work from that cached Renderers
 * array, so it must be rebuilt whenever child renderers are added or removed. _ghosted and
 * _stepMaterialBuffer remember which material state each renderer is in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBILib;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace LEGO.DBIX.Model {
	public class StepBrick : MonoBehaviour {
		public BrickDraft BrickDraft { get; private set; }
		public Brick Brick { get; private set; }
		public Renderer[] Renderers { get; private set; }
		public Bag Bag { get; set; }
		public Dictionary<Part, Transform> BrickParts { get; private set; }

		public Bounds BrickBounds { get { return _brickBounds; } }

		private bool _firstBrickBoundsAdded;
		private bool _ghosted;
		private Bounds _brickBounds;

		/// <summary>
		/// Construct must run first, because CalculateBounds and RebuildRenderers read the child
		/// renderers it creates. Passing isModelBrick false builds the inventory form, with flex
		/// bones reset and the brick moved to the origin.
		/// </summary>
		public void Setup(BrickDraft draft, Brick brick, bool isModelBrick = true) {
			BrickDraft = draft;
			Brick = brick;
			Construct(isModelBrick);

			CalculateBounds();
			RebuildRenderers();
		}

		public void RebuildRenderers() {
			// The true argument also collects renderers on inactive children, so hidden parts
			// still take part in ghosting and flashing.
			Renderers = gameObject.GetComponentsInChildren<Renderer>(true);
		}

        void ApplyFlashingMaterial(Renderer renderer) {
            // The material id is the renderer's cleaned material name plus the flashing suffix,
            // which keys the factory's constructed material.
            var matId = renderer.material.CleanName() + Constants.MP_FLASHING;
            var mat = MaterialFactory.Instance.ConstructFlashingMaterial(renderer.material, matId);
            renderer.material = mat;
        }

		void ApplyGhostMaterial(Renderer renderer) {
			var matId = renderer.material.CleanName() + Constants.MP_GHOST;
			var mat = MaterialFactory.Instance.ConstructGhostMaterial(renderer.material, matId);

			// This is read before the loop below destroys the current materials. Untextured
			// renderers get a second depth material after the ghost material.
			bool hasNoTexture = (renderer.material.mainTexture == null);

			for (int i = 0; i < renderer.materials.Length; i++) {
				Destroy(renderer.materials[i]);
			}

			if (hasNoTexture) {
				renderer.materials = new Material[] { mat, MaterialFactory.Instance.DepthMaterial };
			} else {
				renderer.material = mat;
			}
		}

		void RevertMaterial(Renderer renderer) {
			// The ghost suffix is stripped from the name so the original material resource can be
			// looked up again.
			var matId = renderer.material.CleanName().Replace(Constants.MP_GHOST, "");
			var mat = MaterialFactory.GetMaterialResource(matId.Substring(0, matId.Length));

			for (int i = 0; i < renderer.materials.Length; i++) {	
				Destroy(renderer.materials[i]);
			}
			renderer.materials = new Material[] {mat};
		}

		public void ToggleVisible(bool visible) {
			this.gameObject.SetActive(visible);
		}

        /// <summary>
        /// This maps each renderer to the shared material it had before flashing, so
        /// ToggleFlashing(false) can restore it. It is only valid between an on and an off call.
        /// </summary>
        Dictionary<Renderer, Material> _stepMaterialBuffer = new Dictionary<Renderer, Material>();
        /// <summary>
        /// Calling this with false for a renderer that was never buffered makes the dictionary
        /// lookup throw, so calls must come in on/off pairs over the same Renderers array.
        /// </summary>
        public void ToggleFlashing(bool on)
        {
            if(on)
            {
                foreach(var renderer in Renderers)
                {
                    // The shared material is saved before Destroy, because reading
                    // renderer.material gives the renderer its own instance, and only that
                    // instance is destroyed.
                    _stepMaterialBuffer[renderer] = renderer.sharedMaterial;
                    Destroy(renderer.material);
                    ApplyFlashingMaterial(renderer);
                }
            }
            else
            {
                foreach (var renderer in Renderers)
                {
                    Destroy(renderer.material);
                    renderer.material = _stepMaterialBuffer[renderer];
                }

                _stepMaterialBuffer.Clear();
            }
        }

		public void ToggleGhost(bool on) {
			// This guard keeps repeated calls from stacking ghost materials or reverting materials
			// that were never ghosted.
			if(_ghosted == on)
				return;
			
			if(on) {
				foreach(var renderer in Renderers) {
					ApplyGhostMaterial(renderer);
				}
			} else {
				foreach(var renderer in Renderers) {
					RevertMaterial(renderer);
				}
			}
				
			_ghosted = on;
			// Visibility follows the ghost flag, so ToggleGhost(false) also deactivates the
			// GameObject.
			ToggleVisible(on);
		}

		/// <summary>
		/// This walks the chain of first children under the skeleton and gives the node at depth n
		/// the bone at index n. idx only advances when a child exists. With 3 bones and a chain of
		/// 5 transforms, the first 3 are set and the walk stops once idx reaches 3.
		/// </summary>
		void SetBoneTransformationRecursively(Transform boneT, Bone[] partBones, ref int idx) {
			if(idx < partBones.Length) {
				boneT.transform.position = partBones[idx].Transformation.Position.UnityValue.ToUnityVector3();
				boneT.transform.rotation = partBones[idx].Transformation.Rotation.UnityValue.ToUnityQuaternion();
				if(boneT.childCount > 0) {				
					idx++;
					SetBoneTransformationRecursively(boneT.GetChild(0), partBones, ref idx);
				}
			}
		}

		/// <summary>
		/// Each part is instantiated from the geometry asset whose id comes from the part. Sticker
		/// bricks keep their prefab pose, while other parts are positioned from their bones.
		/// </summary>
		void Construct(bool isModelBrick) {
			BrickParts = new Dictionary<Part, Transform>();
			foreach (var part in Brick.Parts) {
				string id = Brick.GetBrickPartInstanceID(part, isModelBrick);
				var go = (BrickDraft.GetBundleAssetWithID(id) as BrickGeometryAsset).FbxGeom;
				var newPart = CreatePart(part, id, go);
				if(!Brick.IsStickerBrick()) {
					PositionPart(part, newPart, isModelBrick);
				} 
				BrickParts.Add(part, newPart.transform);
			}

			// The brick's own transform takes the pose of the last part added, so it needs at
			// least one part.
			var brickPart = BrickParts.Values.Last();
			//Re-synching
			this.transform.position = brickPart.transform.position;
			this.transform.rotation = brickPart.transform.rotation;

			//Note that this StepBrick may represent the Brick at the stage of a Step,
			//in which case we want it to first update it as a ModelBrick, i.e. position and orientate it,
			//before unparenting to align with the ModelBrick's neutral pivot.
			if(isModelBrick) {
				foreach(var kvp in BrickParts) {
					// worldPositionStays true keeps each part's world pose while it is reparented
					// under this brick.
					kvp.Value.SetParent(this.transform, true);
				}
			} else {
				foreach(var kvp in BrickParts) {
					kvp.Value.SetParent(this.transform, true);
				}
				// Because the parts are already children, moving this transform to the origin
				// carries them with it. A part 2 units from the last part stays 2 units from the
				// origin.
				this.transform.position = Vector3.zero;
				this.transform.rotation = Quaternion.identity;
			}
		}

		/// <summary>
		/// Common parts are expanded before the renderer loop so that the instantiated studs also
		/// get shadows, motion vectors and probes turned off.
		/// </summary>
		public GameObject CreatePart(Part part, string partId, GameObject prefab) {
			var newPart = GameObject.Instantiate(prefab);
            newPart.name = partId;

			//Create the Brick part from geometry data
			PopulateCommonParts(newPart.transform);

            //Flush Surface Parts with ModelViewer
            foreach(var r in newPart.GetComponentsInChildren<Renderer>(true))
            {
                r.receiveShadows               = false;
                r.shadowCastingMode            = ShadowCastingMode.Off;
                r.motionVectorGenerationMode   = MotionVectorGenerationMode.ForceNoMotion;
                r.lightProbeUsage              = LightProbeUsage.Off;
                r.reflectionProbeUsage         = ReflectionProbeUsage.Off;
            }

			if(!DBIExtensions.IsStickerBrick(this.Brick)) {
				//Set Shell and ColourChangeSurface colour and shader parameters
				SetMaterials(newPart, part.Surfaces);

				//Create the Surface Decorations
				SetDecorations(newPart, part.Decorations);
			} else {
				SetupSticker(newPart, part.Sticker.Decoration);
			}
			return newPart;
		}

		/// <summary>
		/// Bones[0] is the root bone and sets the whole part's pose, so an empty Bones list throws
		/// here.
		/// </summary>
		void PositionPart(Part part, GameObject newPart, bool isModelBrick) {
			var partBones = part.Bones;
			Bone bone = partBones[0];

			//Position the root bone
			newPart.transform.position = bone.Transformation.Position.UnityValue.ToUnityVector3();
			newPart.transform.rotation = bone.Transformation.Rotation.UnityValue.ToUnityQuaternion();

			if(part.PartType == Part.Type.flex) {
				//model brick
				if(isModelBrick) {
					int idx = 0;
					// Only model bricks pose the flex skeleton from the remaining bones, starting
					// at index 0, which is the same root bone used above.
					SetBoneTransformationRecursively(newPart.transform.Find(Constants.SKELETON_NAME).GetChild(0), partBones.ToArray(), ref idx);
				} else { //inventory brick
					//For the Inventory, flex parts don't have initial positions; reset the root bone.
					Transform idleBoneRoot = newPart.transform.Find(Constants.SKELETON_NAME).GetChild(0);
					idleBoneRoot.localPosition = Vector3.zero;
					idleBoneRoot.localRotation = Quaternion.identity;
				}
			}
		}

		/// <summary>
		/// Every placeholder under a child whose name is in COMMON_PARTS_NAMES is replaced by a
		/// prefab named after everything before its last underscore. For example, "Stud_03" loads
		/// CommonParts/Stud. Each placeholder name therefore needs an underscore.
		/// </summary>
		void PopulateCommonParts(Transform parent) {
			//Children should only be surface child parents
			//Check for children in root named "Common__<xyz>"
			foreach(Transform child in parent) {
				if(Constants.COMMON_PARTS_NAMES.Contains(child.gameObject.name)) {
					// GetComponentsInChildren returns a snapshot, so clones parented during the
					// loop are not visited and destroying placeholders does not disturb the
					// iteration. The snapshot includes the child itself, which the check below
					// skips.
					var nominalChildren = child.GetComponentsInChildren<Transform>();
					foreach(var stud in nominalChildren) {
						if(stud != child) {
							var clipName = stud.gameObject.name;
							clipName = clipName.Substring(0, clipName.LastIndexOf('_'));
							var prefab = AssetCache.GetLazyLoadResourceEntity<GameObject>(LEGOApplication.Active.AppName + "/CommonParts/" + clipName);
							if(prefab != null) {
								var clone = GameObject.Instantiate(prefab, stud.position, stud.rotation);
								clone.transform.SetParent(child, true);
							} else {
								LEGOLogger.LogWarning("Common part '{0}' cannot be loaded ànd parented to '{1}'", clipName, parent.name);
							}

							// The placeholder is removed even when its prefab failed to load.
							GameObject.DestroyImmediate(stud.gameObject);
						}
					}
				}
			}
		}

		/// <summary>
		/// Every direct child of commonParent must have a MeshRenderer, and all of them share one
		/// material.
		/// </summary>
		void ApplyCommonPartsMat(Transform commonParent, string matId, SurfaceDescription.Shader shader, string tag, Texture2D commonNormals) {
			var mat = MaterialFactory.Instance.ConstructABSMaterial(matId, shader, tag, commonNormals);
			foreach(Transform child in commonParent) {
				child.GetComponent<MeshRenderer>().material = mat;
			}
		}

		void SetMaterials(GameObject partGO, List<SurfaceDescription> surfaceDescriptions) {
            Texture2D shellNormals = null;
			if(surfaceDescriptions != null) {
                //Clone Surface Description
                var replicatedDescriptions = new List<SurfaceDescription>(surfaceDescriptions);

				var colourChangeSurfaces = partGO.transform.Find("ColourChangeSurfaces");
				if(colourChangeSurfaces != null) {
					// Description 0 colours the shell and description i colours Exp_ColorChange_i,
					// so N surfaces need N+1 descriptions. With 3 surfaces and 2 descriptions, 2
					// defaults are added (3-2+1), giving indices 0 to 3.
					int extraMatsCount = colourChangeSurfaces.childCount - replicatedDescriptions.Count + 1;
					if(extraMatsCount < 0) {
						extraMatsCount = 0;
					}
					
					for(var i=0; i<extraMatsCount; i++) {
						// Missing surfaces get colour id 1 with the shiny plastic shader.
						var extraDesc = new SurfaceDescription {
							ColorId = 1,
							ShaderId = SurfaceDescription.Shader.shinyPlastic
						};

						replicatedDescriptions.Add(extraDesc);
					}
				}

                // The shell normal map is looked up by the part name, which Construct set to the
                // geometry asset id.
                shellNormals = (this.BrickDraft.GetBundleAssetWithID(partGO.name) as BrickGeometryAsset).ShellNormalMap;

				var multipleCnt = replicatedDescriptions.Count;
				for(int i=0; i<multipleCnt; i++) {
					var color = replicatedDescriptions[i].ColorId.ToString();
					var shaderType = replicatedDescriptions[i].ShaderId;
					var shellP = partGO.transform.Find("Shell");

					if(i == 0) {
						if(shellP != null) {
							var mat = MaterialFactory.Instance.ConstructABSMaterial(color, shaderType, partGO.name + Constants.MP_SHELL, shellNormals);
							var shellRenderer = shellP.GetComponent<Renderer>();
							if(shellRenderer != null) {
								var mats = shellRenderer.materials;
								// A shell with several submeshes gets the same material in every
								// slot.
								if(mats.Length > 1) {
									LEGOLogger.LogWarning("Part '{0}' has more than 1 submesh", partGO.name);
									for(int s=0; s<mats.Length; s++) {
										mats[s] = mat;
									}
									shellRenderer.materials = mats;
								} else {
									shellRenderer.material = mat;
								}

	                            // Handle extracting common parts
	                            Texture2D commonNormals = null;
	                            var resCommon = LEGOApplication.Active.AppName + "/NormalMaps/";
	                            // Knobs and tubes or pins take the shell's colour and shader but
	                            // use their own shared normal maps.
	                            foreach(Transform child in partGO.transform) {
	                                switch(child.gameObject.name) {
	                                    case "Knobs":
	                                        commonNormals = AssetCache.GetLazyLoadResourceEntity<Texture2D>(resCommon + "Knobs_N_L");
	                                        ApplyCommonPartsMat(child, color, shaderType, Constants.MP_KNOBS, commonNormals);
	                                        break;
	                                    case "Tubes":
	                                    case "Pins":
	                                        commonNormals = AssetCache.GetLazyLoadResourceEntity<Texture2D>(resCommon + "TubesPins_N_L");
	                                        ApplyCommonPartsMat(child, color, shaderType, Constants.MP_TUBES_PINS, commonNormals);
	                                        break;
	                                }
	                            }
							} else {
								LEGOLogger.LogWarning("Can't find a renderer component in Shell for ID '{0}'", partGO.name);
							}
						} else {
							LEGOLogger.LogWarning("Can't find Shell transform on part '{0}'", partGO.name);
						}
					} else {
						// Indices with no matching surface are skipped quietly, so surplus
						// descriptions have no effect.
						var surfaceP = partGO.transform.Find("ColourChangeSurfaces/Exp_ColorChange_" + i);
						if(surfaceP != null) {
							var mat = MaterialFactory.Instance.ConstructABSMaterial(color, shaderType, partGO.name + Constants.MP_SURFACE + i, shellNormals);
							surfaceP.GetComponent<Renderer>().material = mat;
						}
					}
				}
			} else {
				LEGOLogger.LogWarning("No materials found on brick '{0}'", partGO.name);
			}
		}

		public void SetDecorations(GameObject partGO, List<DecorationDescription> decorationDescriptions) {
			//Resetting all surfaces whenever this is invoked
			var decosP = partGO.transform.Find("DecorationSurfaces");
			// Every decoration surface is blanked and hidden first, so repeated calls start from a
			// clean state and surfaces left undescribed stay hidden.
			if(decosP != null) {
				foreach(Transform surface in decosP) {
					surface.gameObject.GetComponent<Renderer>().material = MaterialFactory.Instance.ConstructDecorationMaterial(null, false);
					surface.gameObject.SetActive(false);
				}
			}

			if(decorationDescriptions != null) {
                // A decoration brief id of 0 means the brick has no decorations. The reset above
                // has already run.
                if(Brick.DecorationBrief.Id == 0)
                    return; //No decorations on brick

                var cmpdAsset = BrickDraft.GetBundleAssetWithID(Brick.DecorationBrief.Id.ToString()) as CompoundDecorationAsset;
				if(cmpdAsset != null) {
					foreach(var decoDesc in decorationDescriptions) {
						var decorationTexture = cmpdAsset.GetAtomicDeco(decoDesc.ImageId);
						if(decorationTexture != null) {
                            // Exception for painted baseplates
                            if(!decosP && decorationDescriptions.Count == 1 && decoDesc.SurfaceName.ToLower().Contains("paint"))
                            {
                                // Shell Surface
                                var shellSurface = partGO.transform.Find("Shell");
                                if(shellSurface)
                                {
                                    // The existing solid material name is passed so the paint
                                    // material can combine the part's colour with the decoration
                                    // texture.
                                    var solidMatId = shellSurface.gameObject.GetComponent<Renderer>().material.CleanName();
                                    var shellSurfMat = MaterialFactory.Instance.CostructPaintMaterial(solidMatId, decorationTexture, false);
                                    shellSurface.gameObject.GetComponent<Renderer>().material = shellSurfMat;
                                }

                                // ColorChangeSurface
                                var colourChangeSurfaces = partGO.transform.Find("ColourChangeSurfaces");
                                if(colourChangeSurfaces)
                                {
                                    foreach(Transform surface in colourChangeSurfaces.transform)
                                    {
                                        var colSolidMatId = surface.gameObject.GetComponent<Renderer>().material.CleanName();
                                        var matSurfMat = MaterialFactory.Instance.CostructPaintMaterial(colSolidMatId, decorationTexture, false);
                                        surface.gameObject.GetComponent<Renderer>().material = matSurfMat;
                                    }
                                }

                                // Recalulate tangents
                                if(shellSurface)
                                    shellSurface.gameObject.GetComponent<MeshFilter>().mesh.RecalculateTangents();
                            }
                            else
                            {
                                var surfaceP = partGO.transform.Find("DecorationSurfaces/" + decoDesc.SurfaceName);
                                if(surfaceP)
                                {
                                    var mat = MaterialFactory.Instance.ConstructDecorationMaterial(decorationTexture, false);

                                    var renderer = surfaceP.gameObject.GetComponent<Renderer>();
                                    renderer.material = mat;

                                    // Only surfaces with a loaded decoration are reactivated.
                                    surfaceP.gameObject.SetActive(true);
                                }
                            }
                        }
						else {
							LEGOLogger.LogWarning("Missing decoration {0} at surface {1}", decoDesc.ImageId, decoDesc.SurfaceName);
						}
					}
				} else {
					LEGOLogger.LogWarning("Brick {0} missing its CompoundDecoration {1}", Brick.Design.ToString(), Brick.DecorationBrief.Id.ToString());
				}
			}
		}

		public void SetupSticker(GameObject partGO, DecorationDescription decorationDescription) {
			//Get the Part game object, then set Decoration
			var surfaceP = partGO.transform.Find("Shell");

			if(surfaceP != null) {
				//texture is stickerId
				var decoAsset = (this.BrickDraft.GetBundleAssetWithID(decorationDescription.ImageId)) as DecorationAsset;
				var mat = MaterialFactory.Instance.ConstructDecorationMaterial(decoAsset.Decoration, false);
				// Slot 0 draws the decoration and slot 1 draws the back face with its own shader.
				var mats = new Material[2];
				mats[0] = mat;
				mats[1] = new Material(Shader.Find(Constants.SN_STICKER_BACKFACE));
				surfaceP.GetComponent<Renderer>().materials = mats;
			} else {
				LEGOLogger.LogWarning("Can't find Shell transform on sticker '{0}'", partGO.name);
			}
		}

		/// <summary>
		/// Earlier bounds are discarded, so this can be called again after parts change pose.
		/// </summary>
		public void CalculateBounds() {
            //Calculate bounding box once
            _brickBounds = new Bounds();
            _firstBrickBoundsAdded = false;

            SkinnedMeshRenderer[] smrs = this.GetComponentsInChildren<SkinnedMeshRenderer>();
            if(smrs != null) {
                foreach(var smr in smrs) {
                    // Skinned renderers are set to update when offscreen so their bounds keep
                    // following the current pose.
                    smr.updateWhenOffscreen = true;
                }
            }


            var childTransforms = this.GetComponentsInChildren<Transform>();
			foreach(var child in childTransforms) {
				// Only the shell and colour-change surfaces count toward the box. Decorations and
				// common parts are ignored.
				if (child.name.Equals("Shell"))
				{
					AddBounds(child.GetComponent<Renderer>().bounds);
				}
				else if (child.name.Equals("ColourChangeSurfaces"))
				{
					var colSurfaceRenderers = child.GetComponentsInChildren<Renderer>();
					foreach (var colSurfaceRenderer in colSurfaceRenderers)
					{
						AddBounds(colSurfaceRenderer.bounds);
					}
				}
				else if(child.name.Equals("ColorChangeSurface")) {
					LEGOLogger.LogWarning("Found 'ColorChangeSurface' child in brick '{0}'; Rev '{1}'", 
						this.Brick.Design.Id.ToString(), this.Brick.Design.Revision);
				}
			}
		}

        void AddBounds(Bounds bounds)
        {
            //Updating bounding box -> bounds.Encapsulate(child.GetComponent<Renderer>().bounds); does not work all the time
            //e.g; slope brick (50950c15_) returns a 0f boundingbox when enabled from disabled .. Not sure why ... ->
            //so calculate it manually
            if(_firstBrickBoundsAdded)
            {
                _brickBounds.Encapsulate(bounds);
                return;
            }
            // The first bounds replace the default empty box, which otherwise sits at the origin
            // and would be pulled into the box by Encapsulate.
            _brickBounds             = bounds;
            _firstBrickBoundsAdded = true;
        }

		void OnDrawGizmos() {
			// Nothing is drawn until at least one shell or surface bound has been added.
			if(_firstBrickBoundsAdded) {
				var storedCol = Gizmos.color;
				Gizmos.color = Color.cyan;
				// The stored bounds come from the renderers, so they are already in world space.
				Gizmos.DrawWireCube(_brickBounds.center, _brickBounds.size);
				Gizmos.color = storedCol;
			}
		}
	}
}
