/*
 * Starts the Utage talk scene in a fixed order from the Start coroutine. It plays the optional
 * fade texture stream to its end, waits for the AdvEngine boot loading when isWaitBoot is set,
 * then closes this view. It then opens the load-wait screen if isWaitDownLoad is set and loadWait
 * exists, and otherwise calls BootMain. BootMain prefers the introduction tutorial, then
 * reflections in reflection mode, then the main game's start greetings.
 */
using System.Collections;
using UnityEngine;
using Utage;
using Object = UnityEngine.Object;
using static JALRERA.Hostesses.Talk.CabaretClubTalkScene;

namespace JALRERA.Hostesses.Talk
{
	//起動
	public class UtageTalkBoot : UguiView
	{
		[SerializeField]
		AdvEngine engine;
		public UguiFadeTextureStream fadeTextureStream;
		public UtageTalkMainGame talkMain;
		public UtageTalkLoadWait loadWait;
		public UtageTalkReflection reflection;
		public UtageTalkEndGame endGame;
		public UtageTalkIntroduction introduction;

		public GameObject effectEP;

		public bool isWaitBoot;
		public bool isWaitDownLoad;
		
		/// <summary>
		/// Lazily finds and caches the scene's AdvEngine when none is assigned.
		/// </summary>
		public AdvEngine Engine => engine != null ? engine : (engine = FindObjectOfType<AdvEngine>());

		// Start is called before the first frame update
		public void Start()
		{
			StartCoroutine(CoUpdate());
		}

		//起動と、必要ならローディング待ち
		IEnumerator CoUpdate()
		{
			if (fadeTextureStream)
			{
				fadeTextureStream.gameObject.SetActive(true);
				fadeTextureStream.Play();
				while (fadeTextureStream.IsPlaying)
				{
					yield return 0;
				}
			}

			//起動待ち
			if (isWaitBoot)
			{
				while (Engine.IsWaitBootLoading)
				{
					yield return 0;
				}
			}

			//起動自体が完了したので、UtageTalkを閉じる
			Close();

			//ファイルのダウンロード待ち
			if (isWaitDownLoad && loadWait != null)
			{
				//ローディング待ち画面へ
				loadWait.OpenOnBoot();
			}
			else
			{
				//そのまま起動
				BootMain();
			}
			yield break;
		}

		//メインゲーム起動
		public void BootMain()
		{
			//チュートリアルがあるなら
			if (introduction != null)
			{
				introduction.OpenTutorial();
			}
			else
			{
				if (IsReflectionMode)
				{
					reflection.OpenReflections();
				}
				else
				{
					talkMain.OpenStartGreetings();
				}

			}
		}
	}
}
