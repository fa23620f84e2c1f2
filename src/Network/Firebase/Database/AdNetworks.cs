/*
 * Holds the ad-network weights read from the Firebase "AdNetworks" node and pushes each new value
 * to subscribers. ValueChanged parses the node's JSON into a DistributionRatio and emits it
 * through OnValueChangedAdStyleData. The DistributionRatio holds one LotteryWeight per ad style; a
 * weight set is chosen with GetRatio, and a network is drawn from it with Lottery.
 */
using System;
using System.Linq;
using JALRERA.Manager;
using Firebase.Database;
using UniRx;
using UnityEngine;

namespace Network.Firebase.Database
{
    public class AdNetworks : IFirebaseDatabaseModel
    {
        [Serializable]
        public struct DistributionRatio
        {
            public LotteryWeight Banner;
            public LotteryWeight Interstitial;
            public LotteryWeight InterstitialMovie;
            public LotteryWeight RewardMovie;

            [Serializable]
            public class LotteryWeight
            {
                /// <summary>
                /// Weights are relative integers. Their sum across the networks still in play sets
                /// the range of the draw.
                /// </summary>
                public int Adfurikun;
                public int AppLovin;

                public override string ToString()
                {
                    return string.Format("Adfurikun:{0} AppLovin:{1}", Adfurikun, AppLovin);
                }

                public int ParamFromString(string adName)
                {
                    switch (adName)
                    {
                        case "Adfurikun":
                            return this.Adfurikun;
                        case "AppLovin":
                            return this.AppLovin;
                    }
                    // Any name other than the two known ones weighs 0, so it can never be drawn.
                    return 0;
                }

                public AdNetwork Lottery(System.Collections.Generic.List<AdNetwork> escapes = null)
                {
                    var names = new System.Collections.Generic.List<string>{
                        "Adfurikun",
                        "AppLovin"
                    };
                    if (escapes != null)
                    {
                        // Each name is parsed into the AdNetwork enum to compare it with the
                        // excluded networks. The strings in the list must therefore match the enum
                        // member names exactly, or Enum.Parse throws.
                        names = names.FindAll(name => !escapes.Contains((AdNetwork)Enum.Parse(typeof(AdNetwork), name)));
                    }
                    var sum = names.Sum(name => ParamFromString(name));
                    // Random.Range with int bounds excludes the maximum, so key lies in 0..sum-1.
                    // Example: Adfurikun 3 and AppLovin 1 give sum 4. A key of 0, 1 or 2 drops
                    // below zero after subtracting 3 and picks Adfurikun; a key of 3 lands on 0,
                    // continues, and then picks AppLovin, giving a 3:1 split.
                    var key = UnityEngine.Random.Range(0, sum);
                    foreach (var name in names)
                    {
                        key -= this.ParamFromString(name);
                        if (key >= 0)
                        {
                            continue;
                        }
                        return (AdNetwork)Enum.Parse(typeof(AdNetwork), name);
                    }
                    // Reached when every weight is 0 or every network is excluded. Range(0, 0)
                    // returns 0, no subtraction makes key negative, and AdNetwork.Lottery is
                    // returned instead of a network.
                    return AdNetwork.Lottery;
                }
            }

            public LotteryWeight GetRatio(AdStyle style)
            {
                switch (style)
                {
                    case AdStyle.Banner:
                        return this.Banner;
                    case AdStyle.Interstitial:
                        return this.Interstitial;
                    case AdStyle.RewardMovie:
                        return this.RewardMovie;
                    case AdStyle.InterstitialMovie:
                        return this.InterstitialMovie;
                }
                // Any AdStyle without a weight set here throws.
                throw new ArgumentOutOfRangeException("style", style, null);
            }

            public override string ToString()
            {
                return string.Format("Banner: {0}\n Interstitial: {1}\n RewardMovie: {2}\n InterstitialMovie: {3}", Banner, Interstitial, RewardMovie, InterstitialMovie);
            }
        }

        private const string Path = "AdNetworks";
        private DatabaseReference _adNetworkDatabaseReference;

        private readonly Subject<DistributionRatio> _onValueChangedAdStyleData = new Subject<DistributionRatio>();

        public IObservable<DistributionRatio> OnValueChangedAdStyleData
        {
            get { return _onValueChangedAdStyleData.AsObservable(); }
        }

        public void Initialize()
        {
            // A second call, such as the one from LateInitialize, returns here instead of adding
            // the handler again.
            if (_adNetworkDatabaseReference != null)
            {
                return;
            }
            _adNetworkDatabaseReference = FirebaseDatabase.DefaultInstance.GetReference(Path);

            _adNetworkDatabaseReference.ValueChanged += this.ValueChanged;
        }

        private void ValueChanged(object sender, ValueChangedEventArgs args)
        {
            // On a database error nothing is emitted, so subscribers keep the last ratio they
            // received.
            if (args.DatabaseError != null)
            {
                Debug.LogError(args.DatabaseError.Message);
                return;
            }
            Debug.LogFormat("<color=green>[{0}]:{1}</color>", args.Snapshot.Key, args.Snapshot.GetRawJsonValue());

            // JsonUtility maps the node's keys onto the struct's fields by name. The database keys
            // must therefore read Banner, Interstitial, InterstitialMovie and RewardMovie.
            var data = JsonUtility.FromJson<DistributionRatio>(args.Snapshot.GetRawJsonValue());
            Debug.Log(data.ToString());
            _onValueChangedAdStyleData.OnNext(data);
        }

        public void Dispose()
        {
            if (_adNetworkDatabaseReference == null)
            {
                return;
            }
            _adNetworkDatabaseReference.ValueChanged -= this.ValueChanged;
        }
    }
}
