/*
 * Parses an icon reference and returns an icon index. The text can be empty, which gives 0, or a
 * plain integer. It can also be anything that MatchNumberPair accepts. The last form is a list of
 * ranges in parentheses, such as "(a-b;c-d)", which turns into a random pick.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using BELRIRA.Core;
using BELRIRA.Core.IO;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Legacy.Assets.Icons
{
    internal class MedievaIconRef
    {
        /// <summary>
        /// Shared instance built from an empty string, so its Value is always 0.
        /// </summary>
        internal static readonly MedievaIconRef Null = new MedievaIconRef(string.Empty);

        private readonly bool                   _IsRandom;
        private readonly int                    _Index;
        private readonly Tuple<int,int>[]       _RandomList;
    
        /// <summary>
        /// For a random ref, each read first picks a range from _RandomList and then a number
        /// offset from that range's start, so two reads can give different indices.
        /// </summary>
        public int     Value
        {
            get
            {
                if(_IsRandom)
                {
                    Tuple<int,int> pair = _RandomList[Randoms.Next(_RandomList.Length-1)];
                    return Randoms.Next(pair.Item2-pair.Item1)+pair.Item1;
                }
                return _Index;
            }
        }
        public bool IsRandom { get { return _IsRandom; } }

        /// <summary>
        /// The checks run in order, from the most specific to the least: empty, integer, number
        /// pair, then range list. The first match sets all three fields and returns.
        /// </summary>
        public MedievaIconRef(string value)
        {
            if(string.IsNullOrEmpty(value))
            {
                _IsRandom   = false;
                _Index      = 0;
                _RandomList = null;
                return;
            }

            int v;
            if(int.TryParse(value, out v))
            {
                _IsRandom   = false;
                _Index      = v;
                _RandomList = null;
                return;
            }

            StringTokenizer tok = new StringTokenizer(value);
            int             i0;
            if(tok.MatchNumberPair(32, out i0))
            {
                _IsRandom   = false;
                _Index      = i0;
                _RandomList = null;
                return;
            }
            if(tok.MatchChar('('))
            {
                List<Tuple<int,int>> list = new List<Tuple<int,int>>();
                // Each pass needs a number, a '-', and a second number. If one is missing the loop
                // stops and the constructor throws. After each range, ')' ends the list and ';'
                // asks for another range.
                do
                {
                    int i1,i2;
                    if(!tok.MatchNumberPair(32, out i1)) break;
                    if(!tok.MatchChar('-')             ) break;
                    if(!tok.MatchNumberPair(32, out i2)) break;
                    list.Add(new Tuple<int,int>(i1,i2));
                    if(tok.MatchChar(')'))
                    {
                        _IsRandom   = true;
                        _Index      = 0;
                        _RandomList = list.ToArray();
                        return;
                    }
                }
                while(tok.MatchChar(';'));
            }
            
            // Reached when nothing matched, or when the range list broke off or never got its
            // closing ')'.
            throw new Exception("MedievaIConRef: could not parse icon format '"+value+"'.");
        }

        /// <summary>
        /// A random ref prints only how many ranges it has, not the ranges.
        /// </summary>
        public override
        string ToString()
        {
            if(_IsRandom)
            {
                return string.Format("Random from {0} lists.", _RandomList.Length);
            }
            return _Index.ToString();
        }       
    }
}
