/*
 * Loads a Live2D model from a model JSON asset and the files it references, then drives its
 * motions and expressions and answers hit tests against it. The static AddSubFiles walks the JSON
 * keys and registers each referenced file as a sub-file of the asset. The constructor later reads
 * those files back through ReadSubFile, using the same combined directory-plus-relative paths, so
 * both sides must build paths the same way (model and motion files get a ".bytes" suffix). At
 * runtime, UpdateMotionFinished watches MainMotionManager and restarts or replaces the current
 * motion according to CurrentMotionSetting.PlayType; ChangeMotion and ChangeRandomMotion start
 * motions on request. Hit tests map area names through hitAreaIds to draw data and turn its
 * transformed points into world-space rectangles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using live2d;
using live2d.framework;


namespace Utage
{
	//! モデルデータ
	public class Live2DModelData
	{
		/// <summary>
		/// Invoked by StartMotion with the starting motion's VoiceFile, which is null when the
		/// motion has no sound entry or sound is disabled, so handlers must accept null.
		/// </summary>
		public Action<AssetFile> CallbackPlaySound;

		//! サイズ
		public float Width { get; private set; }
		/// <summary>
		/// Both are the canvas size divided by PixelsToUnits; for example, a canvas 1280 wide with
		/// PixelsToUnits 100 gives Width 12.8.
		/// </summary>
		public float Height { get; private set; }

		/// <summary>
		/// Compared against group names while motions load, to set IsIdleType, and used as the
		/// group for IdleOnEnd; it is set before LoadGraphic, so changing it later does not re-flag
		/// loaded motions.
		/// </summary>
		public string MotionGroupNameIdle { get; set; }

		//! Live2Dのモデル
		public Live2DModelUnity Live2DModel{ get; private set; }
		//! モーションデータ
		public Dictionary<string, MotionGroup> MotionGroups{ get; private set; }

		//! モーション用キュー
		public MotionQueueManager MainMotionManager{ get; private set; }

		//! 表情データ
		public Dictionary<string, L2DExpressionMotion> Expressions{ get; private set; }

		//! 表情用キュー
		public MotionQueueManager ExpressionManager{ get; private set; }

		//! 現在の表情
		public string CurrentExpressionName { get; private set; }

		//! ポーズ
		public Live2DPose Pose { get; private set; }

		//! 物理演算
		public L2DPhysics Physics { get; private set; }

		/// <summary>
		/// Built once by InitMatrix and applied before the caller's local-to-world matrix in
		/// HitPointsToWorldRect.
		/// </summary>
		public Matrix4x4 ModelMatrix { get; private set; }
	
		//! 座標変換情報
		public float PixelsToUnits{ get; private set; }

		//! 再生中のモーション
		public MotionSetting CurrentMotionSetting { get; private set; }
		/// <summary>
		/// True only when a motion setting exists and its motion was loaded from the idle group.
		/// </summary>
		public bool IsCurrentMotionIdle { get { return (CurrentMotionSetting != null && CurrentMotionSetting.Motion.IsIdleType); } }

		private Live2DSettings Settings { get { return Live2DForUtage.GetInstance().Settings; } }

		/// <summary>
		/// While false, StartMotion plays the no-fade copy regardless of its isFade argument.
		/// </summary>
		internal bool IsInit { get; set; }

		/// <summary>
		/// Maps hit area names from the JSON "hit_areas" list to draw data ids; a duplicate name
		/// makes Add throw, which the outer catch in LoadModelJson turns into a log that also skips
		/// every later section.
		/// </summary>
		private Dictionary<string, string> hitAreaIds = new Dictionary<string, string>();

		internal Live2DModelData(GraphicInfoList graphic, int layer, float pixelsToUnits)
		{
			// The collections must exist before LoadGraphic, because loading fills them.
			MotionGroups = new Dictionary<string, MotionGroup>();
			MainMotionManager = new MotionQueueManager();
			Expressions = new Dictionary<string, L2DExpressionMotion>();
			ExpressionManager = new MotionQueueManager();

			MotionGroupNameIdle = "idle";
			this.PixelsToUnits = pixelsToUnits;

			// LoadModel, called inside this, assigns Live2DModel; setLayer, InitMatrix and the
			// size lines all dereference it, so they must come after.
			LoadGraphic(graphic);
			Live2DModel.setLayer(layer);

			InitMatrix();

			Height = Live2DModel.getCanvasHeight() / PixelsToUnits;
			Width = Live2DModel.getCanvasWidth() / PixelsToUnits;
		}
	
		private void LoadGraphic(GraphicInfoList graphic)
		{
			// Sub-files exist only if AddSubFiles has already run for this asset; otherwise an
			// error is logged and nothing is loaded.
			if(0 < graphic.Main.File.SubFiles.Count)
			{
				LoadModelJson(graphic.Main.File);
			}
			else
			{
				Debug.LogError( "NotFound Live2D Files");
			}
		}

	
		//! モデルJSONが参照するファイルをサブファイルとして追加する
		public static void AddSubFiles(Live2DSettings settings, AssetFile file)
		{
			try
			{
				Value obj = Json.parseFromString(file.Text);
				string path = FilePathUtil.GetDirectoryPath( file.FileName );


				// Only the model and motion paths get ".bytes" appended; textures, sounds, pose,
				// physics and expressions are used as written in the JSON.
				string modelFilePath = obj.get("model").toString()+".bytes";
				AddSubFile( file, path, modelFilePath );

				// TEXTUREの読み込み
				int num_textures = obj.get("textures").getVector(null).Count;
				for( int i = 0; i < num_textures; i++ )
				{
					AddSubFile( file, path, obj.get("textures").get(i).toString() );
				}

				// モーションの読み込み
				if(obj.getMap(null).ContainsKey("motions") )
				{
					Dictionary<string, Value> motions=obj.get("motions").getMap(null);
					foreach( KeyValuePair<string, Value> kvp in motions )
					{
						string group = kvp.Key.ToString();
						Value vlist = obj.get("motions").get(group);
						int num_group = vlist.getVector(null).Count;
						for (int i = 0; i < num_group; i++) {
							Value mval = vlist.get(i);
							string motionFilePath=mval.get("file").toString();
							AddSubFile( file, path, motionFilePath+".bytes");
							if (mval.getMap(null).ContainsKey("sound") && settings.SoundType != SoundType.None)
							{
								string soundFilePath = mval.get("sound").toString();
								AddSubFile( file, path, soundFilePath );
							}
						}
					}
				}

				if(obj.getMap(null).ContainsKey("pose"))
				{
					AddSubFile( file, path, obj.get("pose").toString()); 
				}
				if(obj.getMap(null).ContainsKey("physics"))
				{
					AddSubFile( file, path, obj.get("physics").toString()); 
				}
				if(obj.getMap(null).ContainsKey("expressions"))
				{
					Value vlist = obj.get("expressions");
					int num_group = vlist.getVector(null).Count;
					for (int i = 0; i < num_group; i++) {
						Value mval = vlist.get(i);
						AddSubFile( file, path, mval.get("file").toString()); 
					}	
				}
			}
			catch (Exception e)
			{
				Debug.LogError("LoadAsObservable error :"+file.FileName +"  "+e.Message);
			}
		}

		/// <summary>
		/// Combines the JSON's directory with the relative path; ReadSubFile uses the same Combine
		/// call so the keys match.
		/// </summary>
		static void AddSubFile(AssetFile file, string rootDir, string path)
		{
			file.LoadAndAddSubFile( FilePathUtil.Combine(new string[] { rootDir, path }) );
		}

		//! モデルJSONをロードする
		void LoadModelJson(AssetFile file)
		{
			// The outer try aborts everything after a failure, while motions and expressions each
			// have an inner try, so one bad entry is logged and skipped.
			try
			{
				Value obj = Json.parseFromString(file.Text);
				string path = FilePathUtil.GetDirectoryPath( file.FileName );
				// The model is loaded first because textures, init params and parts opacity are
				// all applied to Live2DModel.
				LoadModel(ReadSubFile(file, path, obj.get("model").toString()+".bytes").Bytes);

				// TEXTUREの読み込み
				int num_textures = obj.get("textures").getVector(null).Count;
				for( int i = 0; i < num_textures; i++ )
				{
					Live2DModel.setTexture(i, ReadSubFile(file, path, obj.get("textures").get(i).toString() ).Texture);
				}

				// モーションの読み込み
				if(obj.getMap(null).ContainsKey("motions") )
				{
					Dictionary<string, Value> motions=obj.get("motions").getMap(null);
					foreach( KeyValuePair<string, Value> kvp in motions )
					{
						// A group is added to MotionGroups even if every motion in it failed to
						// load, leaving it empty.
						MotionGroup motionGroup = new MotionGroup();

						string group = kvp.Key.ToString();

						Value vlist = obj.get("motions").get(group);
						int num_group = vlist.getVector(null).Count;
						for (int i = 0; i < num_group; i++) {

							Value mval = vlist.get(i);
							string fileName=mval.get("file").toString();

							try
							{
								byte[] motionBytes = ReadSubFile(file, path, fileName+".bytes").Bytes;
								// The same bytes are loaded twice so that the fade_in and fade_out
								// settings below change only newMotion; newNoFadeMotion keeps its
								// default fades for cases where fading must be skipped.
								Live2DMotion newMotion = Live2DMotion.loadMotion(motionBytes);
								Live2DMotion newNoFadeMotion = Live2DMotion.loadMotion(motionBytes);
								AssetFile voiceFile = null;
								if (Settings.SoundType != SoundType.None && mval.getMap(null).ContainsKey("sound"))
								{
									string soundFilePath = mval.get("sound").toString();
									voiceFile = ReadSubFile(file, path, soundFilePath );
								}

								if( mval.getMap(null).ContainsKey("fade_in") )
								{
									// The values are parsed with int.Parse, so non-integer text
									// throws and the inner catch skips only this motion.
									newMotion.setFadeIn(int.Parse(mval.get("fade_in").toString()));
								}
								if( mval.getMap(null).ContainsKey("fade_out") )
								{
									newMotion.setFadeOut(int.Parse(mval.get("fade_out").toString()));
								}
		        
								// グループにいれとく
								AddMotionToGroup( group, motionGroup, fileName, newMotion,newNoFadeMotion, voiceFile);
							}
							catch (Exception e)
							{
								Debug.LogError("LoadAsObservable error :"+file.FileName+"  "+fileName+"  "+e.Message);
							}
						}

						// グループ
						MotionGroups.Add( group, motionGroup);
					}
				}

				// ポーズのロード
				if(obj.getMap(null).ContainsKey("pose") )
				{
					Pose = Live2DPose.LoadCustom( ReadSubFile(file, path,obj.get("pose").toString()).Text);
				}

				// 物理演算のロード
				if(obj.getMap(null).ContainsKey("physics") )
				{
					Physics = L2DPhysics.load( ReadSubFile(file, path,obj.get("physics").toString()).Text);
				}

				if(obj.getMap(null).ContainsKey("hit_areas"))
				{
					Value vlist = obj.get("hit_areas");
					int num_group = vlist.getVector(null).Count;
					for( int i = 0 ; i < num_group ; ++i ) 
					{
						Value mval = vlist.get(i);
						hitAreaIds.Add(mval.get("name").toString(), mval.get("id").toString());
					}
				}

				if(obj.getMap(null).ContainsKey("expressions"))
				{
					Value vlist = obj.get("expressions");
					int num_group = vlist.getVector(null).Count;
					for (int i = 0; i < num_group; i++) {

						Value mval = vlist.get(i);
						try
						{
							L2DExpressionMotion motion = L2DExpressionMotion.loadJson(ReadSubFile(file, path, mval.get("file").toString()).Text );
							// The ".exp.json" suffix is stripped from the name, so
							// "smile.exp.json" is stored as "smile"; a duplicate name throws in
							// Add and is logged and skipped here.
							Expressions.Add(mval.get("name").toString().Replace(".exp.json",string.Empty), motion);
						}
						catch (Exception e)
						{
							Debug.LogError("LoadAsObservable error :"+FilePathUtil.Combine(new string[] { path, mval.get("file").toString() })+"  "+e.Message);
						}
					}
				}

				// レイアウトのロード
				if(obj.getMap(null).ContainsKey("layout"))
				{
					Value layout = obj.get("layout");
					foreach (String key in layout.keySet())
					{
						switch(key)
						{
						case "witdh":		layout.get(key).toFloat(); break;
						case "height":		layout.get(key).toFloat(); break;
						case "x":			layout.get(key).toFloat(); break;
						case "y":			layout.get(key).toFloat(); break;
						case "center_x":	layout.get(key).toFloat(); break;
						case "center_y":	layout.get(key).toFloat(); break;
						case "top":			layout.get(key).toFloat(); break;
						case "bottom":		layout.get(key).toFloat(); break;
						case "left":		layout.get(key).toFloat(); break;
						case "right":		layout.get(key).toFloat(); break;
						}
					}
				}

				// 初期表示の取得
				if(obj.getMap(null).ContainsKey("init_param"))
				{
					// Each entry is an object with "id" and "value", applied once to the model as
					// a float parameter.
					Value vlist = obj.get("init_param");
					int num_paramInit = vlist.getVector(null).Count;
					for( int i = 0 ; i < num_paramInit ; ++i ) 
					{
						Value pm = vlist.get(i);
						string paramName = pm.get("id").toString();
						float paramValue = pm.get("value").toFloat();
						Live2DModel.setParamFloat( paramName, paramValue );
					}
				}

				if(obj.getMap(null).ContainsKey("init_parts_visible")) 
				{
					// Same shape as init_param, but each value sets the opacity of the part with
					// that id.
					Value vlist = obj.get("init_parts_visible");
					int num_partsInit = vlist.getVector(null).Count;
					for( int i = 0 ; i < num_partsInit ; ++i ) {
						Value pm = vlist.get(i);
						string paramName = pm.get("id").toString();
						float paramValue = pm.get("value").toFloat();
						Live2DModel.setPartsOpacity( paramName, paramValue);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError("LoadAsObservable error :"+file.FileName+"  "+e.Message);
			}
		}

		/// <summary>
		/// Looks up the sub-file under the exact combined path that AddSubFile registered.
		/// </summary>
		AssetFile ReadSubFile(AssetFile file, string rootDir, string filePath)
		{
			string path = FilePathUtil.Combine(new string[] { rootDir, filePath });
			return file.SubFiles[path];
		}

		void LoadModel(byte[] bytes)
		{
			Live2DModel = Live2DModelUnity.loadModel(bytes);
			Live2DModel.setRenderMode( 1 );
		}

		void AddMotionToGroup(
			string groupName,
			MotionGroup motionGroup,
			string fileName,
			Live2DMotion motion, Live2DMotion noFadeMotion,
			AssetFile voiceFile)
		{
			// With the default MotionGroupNameIdle, only motions in the group keyed "idle" are
			// flagged as idle.
			bool idleType = (groupName == MotionGroupNameIdle);
			// This name is the key ChangeMotion and TryGetMotion search for, across all groups.
			string motionName = FilePathUtil.GetFileNameWithoutDoubleExtension(fileName);
			if (!motionGroup.motions.ContainsKey(motionName))
			{
				motionGroup.motions.Add( motionName, new MotionInfo( motionName,groupName,motion, noFadeMotion, voiceFile, idleType) );
			}
		}

		void InitMatrix()
		{
			// The L2DModelMatrix is sized to the raw canvas, then scaled so its width becomes
			// width / PixelsToUnits and centered at the origin.
			float height = Live2DModel.getCanvasHeight();
			float width = Live2DModel.getCanvasWidth();
			L2DModelMatrix matrix = new L2DModelMatrix(width, height);

			matrix.setWidth (width   / PixelsToUnits);

			matrix.setCenterPosition(0, 0);

			Matrix4x4 m = Matrix4x4.identity;
			float[] array = matrix.getArray();
			// Unity's single-index Matrix4x4 accessor is column-major, so element i goes to row i
			// % 4, column i / 4; the Live2D array is copied in that order.
			for (int i = 0; i < 16; ++i) 
			{
				m[i] = array[i];
			}
			ModelMatrix = m;
		}

		//! メインのモーションの再生が終了していたら、別のモーションを再生する
		internal void UpdateMotionFinished() 
		{
			if( MainMotionManager.isFinished())
			{
				if(CurrentMotionSetting != null)
				{
					if( !CurrentMotionSetting.IsEnd)
					{
						switch(CurrentMotionSetting.PlayType)
						{
						case MotionPlayType.Loop:
							// StartMotion replaces CurrentMotionSetting with a new one, so IsEnd
							// starts false again and the loop continues.
							StartMotion( CurrentMotionSetting.Motion, CurrentMotionSetting.PlayType);
							break;
						case MotionPlayType.IdleOnEnd:
							// StartRandomMotion records the play type as RandomGroup, so after the
							// first idle pick the idle group keeps cycling at random.
							StartRandomMotion( MotionGroupNameIdle );
							break;
						case MotionPlayType.RandomGroup:
							StartRandomMotion( CurrentMotionSetting.Motion.GroupName);
							break;
						default:
							// Any other play type plays once; marking it ended keeps later calls
							// from acting on it again.
							CurrentMotionSetting.IsEnd = true;
							break;
						}
					}
				}
			}
		}

		//! モーションをランダムに持ってきて動かす
		internal bool ChangeRandomMotion(string groupName, bool isFade=true)
		{
			MotionGroup group;
			if( MotionGroups.TryGetValue(groupName, out group ) == false)
			{
				return false;
			}
			if (CurrentMotionSetting != null)
			{
				if (CurrentMotionSetting.Motion != null)
				{
					if (CurrentMotionSetting.PlayType == MotionPlayType.RandomGroup)
					{
						if (CurrentMotionSetting.Motion.GroupName == groupName)
						{
							//すでにランダムモーション再生中なら、変更しない
							return true;
						}
					}
				}
			}


			MotionInfo motion = GetRandomMotion(groupName);
			if( motion == null)
			{
				return false;
			}
			StartMotion(motion, MotionPlayType.RandomGroup, isFade);
			return true;
		}

		//! モーションをランダムに持ってきて動かす
		bool StartRandomMotion(string groupName, bool isFade=true)
		{
			MotionInfo motion = GetRandomMotion(groupName);
			if( motion == null)
			{
				return false;
			}
			StartMotion(motion, MotionPlayType.RandomGroup, isFade);
			return true;
		}

		//! モーションを変更する
		internal bool ChangeMotion(string name, MotionPlayType playType,bool isFade=true)
		{
			MotionInfo motion;
			if (!TryGetMotion(name, out motion))
			{
				return false;
			}
			if (CurrentMotionSetting != null)
			{
				//再生用のモーションかどうか調べる
				if (!MotionPlayTypeUtil.CheckReplayMotion(CurrentMotionSetting.Motion.Name, name, playType))
				{
					//内的には再生モードを切り替えるだけでOKのパターンなのでここで終了する
					CurrentMotionSetting.PlayType = playType;
					CurrentMotionSetting.IsEnd = false;
					return true;
				}
			}
			StartMotion(motion,playType,isFade);
			return true;
		}

		/// <summary>
		/// The sound callback runs before CurrentMotionSetting is replaced, so a handler still sees
		/// the previous setting.
		/// </summary>
		void StartMotion(MotionInfo motion, MotionPlayType playType, bool isFade=true)
		{
			if( IsInit == false || isFade == false )
			{
				MainMotionManager.startMotion(motion.NoFadeMotion, false);
			}
			else
			{
				MainMotionManager.startMotion(motion.Motion, false);
			}
			// Motion再生時にボイスが指定されていたらここで再生

			if (CallbackPlaySound != null)
			{
				CallbackPlaySound(motion.VoiceFile);
			}
			CurrentMotionSetting = new MotionSetting(motion,playType);
		}

		//!フェード指定をしていないモーションを無理やり再生する
		internal void ChagngeCurrentMotionToNoFade()
		{
			if (CurrentMotionSetting != null)
			{
				MainMotionManager.startMotion(CurrentMotionSetting.Motion.NoFadeMotion, false);
			}
		}

		//! モーションをランダムに持ってくる
		MotionInfo GetRandomMotion(string groupName)
		{
			MotionGroup group;
			if( MotionGroups.TryGetValue(groupName, out group ) == false)
			{
				return null;
			}
			Dictionary<string,MotionInfo>.ValueCollection values = group.motions.Values;
			// The integer Range excludes its maximum, so index runs from 0 to Count-1 and the loop
			// counts down to it; with Count 3 and index 2 the third value is returned. An empty
			// group gives index 0 with nothing to enumerate, so it falls through to the error and
			// returns null.
			int index = UnityEngine.Random.Range(0,values.Count);
			foreach (MotionInfo motion in values)
			{
				if (index == 0)
				{
					return motion;
				}
				--index;
			}
			Debug.LogError("RandomError");
			return null;
		}

		//! モーションを持ってくる
		private bool TryGetMotion(string name, out MotionInfo motion)
		{
			// Groups are searched in dictionary enumeration order, and the first group holding the
			// name wins when several share it.
			foreach (MotionGroup group in MotionGroups.Values)
			{
				if (group.motions.TryGetValue(name,out motion))
				{
					return true;
				}
			}
			motion = null;
			return false;
		} 

	
		//! 表情を変更する
		public bool ChangeExpression(string name)
		{
			L2DExpressionMotion motion;
			// An unknown name returns false and leaves the current expression playing.
			if (Expressions.TryGetValue(name,out motion ))
			{
				CurrentExpressionName = name;
				ExpressionManager.startMotion(motion, false);
				return true;
			}
			return false;
		}

		//! 表情を止める
		public void StopExpression()
		{
			CurrentExpressionName = string.Empty;
			ExpressionManager.stopAllMotions();
		}


		public void SetParamFloat(string paramID, float val) 
		{
			Live2DModel.setParamFloat(paramID, val);
		}
		/// <summary>
		/// Passes the weight through so the value is blended with the current parameter value
		/// instead of replacing it.
		/// </summary>
		public void SetParamFloat(string paramID, float val, float weight)
		{
			Live2DModel.setParamFloat(paramID, val, weight);
		}

		public void SetColor (Color color){
			// The draw param takes alpha first, then red, green and blue.
			Live2DModel.getDrawParam ().setBaseColor (color.a, color.r, color.g, color.b);
		}

		/// <summary>
		/// Returns false when the name is not a known hit area or its draw id is not in the model.
		/// Otherwise it tests the point against the world-space bounding box, which Rect.Contains
		/// checks on x and y only.
		/// </summary>
		public bool HitTest( string hitAreaName, Vector3 point, Matrix4x4 localToWorldMatrix)
		{
			if(hitAreaIds.ContainsKey(hitAreaName))
			{
				Rect rect;
				if (TryGetHitRect(hitAreaIds[hitAreaName], localToWorldMatrix, out rect))
				{
					return rect.Contains(point);
				}
			}
			return false;
		}

		private bool TryGetHitRect( string drawID,Matrix4x4 localToWorldMatrix, out Rect rect)
		{
			// A negative index means the model has no draw data with this id; rect is then left
			// empty and false is returned.
			int drawIndex = Live2DModel.getDrawDataIndex(drawID);
			rect = new Rect();
			if(drawIndex < 0)
			{
				return false;
			}
			float[] points = Live2DModel.getTransformedPoints(drawIndex);
			rect = HitPointsToWorldRect(points, localToWorldMatrix);
			return true;
		}

		/// <summary>
		/// Points are flat x,y pairs in model space; each is mapped by localToWorldMatrix *
		/// ModelMatrix and the min and max are tracked. With no points the rect stays inverted,
		/// with min at float.MaxValue.
		/// </summary>
		private Rect HitPointsToWorldRect(float[] points, Matrix4x4 localToWorldMatrix) 
		{
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, 0);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, 0);

			Matrix4x4 mtx = localToWorldMatrix * ModelMatrix;
			for(int i=0;i<points.Length;i+=2)
			{
				Vector3 v = new Vector3( points[i], points[i + 1], 0 );
				v=mtx.MultiplyPoint(v);
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			return new Rect(){ min = min, max = max};
		}

		/// <summary>
		/// Areas whose draw id is not found in the model are left out, so the list can be shorter
		/// than the number of hit areas.
		/// </summary>
		public List<Rect> GetAllHitRects( Matrix4x4 localToWorldMatrix)
		{
		
			List<Rect> rects = new List<Rect>();
			foreach( string id in hitAreaIds.Values)
			{
				Rect rect;
				if (TryGetHitRect(id, localToWorldMatrix, out rect))
				{
					rects.Add(rect);
				}
			}
			return rects;
		}

		/// <summary>
		/// The box starts inverted, so the first rect found sets both corners. When found is false,
		/// totalRect is returned still inverted.
		/// </summary>
		public bool TryGetTotalHitRect(Matrix4x4 localToWorldMatrix, out Rect totalRect)
		{
			bool found = false;
			totalRect = new Rect();
			totalRect.min = new Vector2(float.MaxValue, float.MaxValue);
			totalRect.max = new Vector2(float.MinValue, float.MinValue);
			foreach (string id in hitAreaIds.Values)
			{
				Rect rect;
				if (TryGetHitRect(id, localToWorldMatrix, out rect))
				{
					totalRect.min = Vector2.Min(totalRect.min, rect.min);
					totalRect.max = Vector2.Max(totalRect.max, rect.max);
					found = true;
				}
			}
			return found;
		}

		//! モーションの情報
		public  class MotionInfo
		{
			/// <summary>
			/// Holds both copies of the motion from LoadModelJson: the one carrying the JSON fades
			/// and the default no-fade one.
			/// </summary>
			public MotionInfo(string name, string groupName, Live2DMotion motion,Live2DMotion noFadeMotion, AssetFile voiceFile,bool isIdleType)
			{
				Name = name;
				GroupName = groupName;
				Motion = motion;
				NoFadeMotion = noFadeMotion;
				VoiceFile = voiceFile;
				IsIdleType = isIdleType;
			}

			public string Name { get; private set; }
			public string GroupName { get; private set; }
			public Live2DMotion NoFadeMotion { get; private set; }
			public Live2DMotion Motion { get; private set; }
			public AssetFile VoiceFile { get; private set; }

			//IdleType のモーションかどうか
			public bool IsIdleType { get; set; }
		}

		//! モーショングループ
		public class MotionGroup
		{
			/// <summary>
			/// Keyed by the motion name derived from its file name; AddMotionToGroup keeps the
			/// first entry for a duplicate name.
			/// </summary>
			public Dictionary<string,MotionInfo> motions=new Dictionary<string,MotionInfo>();
		}

		//! 再生中のモーション
		public class MotionSetting
		{
			/// <summary>
			/// IsEnd starts false; ChangeMotion clears it and UpdateMotionFinished sets it once a
			/// one-shot motion finishes.
			/// </summary>
			public MotionSetting(MotionInfo motion, MotionPlayType playType)
			{
				Motion = motion;
				PlayType = playType;
			}
			public MotionInfo Motion { get; private set; }
			public MotionPlayType PlayType { get; set; }
			public bool IsEnd { get; set; }
		}
	}
}
