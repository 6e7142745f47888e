/*
 * Streams an RTF document from an input stream to an output stream and rewrites it token by token.
 * ReadNext splits the input into groups, control words, control symbols, hex escapes and plain
 * characters. Process dispatches each token, and control words go through FindKeyWord to the
 * action table RalraFen.kwtable. Font, color and style sheet groups are parsed into three mapping
 * tables, and later numeric references are rewritten through their Old2New mappings. A stack of
 * input positions of open braces lets a handler rewind to the start of the current group and skip,
 * copy or parse it whole. An opening brace is held in FPreWrite until it is known whether its
 * group is emitted, and OutStream must be set before Process runs.
 */
using System; 
using System.IO; 
using System.Windows.Forms; 
using AldaTec; 
 
namespace RalraFen 
{ 
   /// <summary>
   /// Owns the position stack and the three mapping tables for one input; Dispose releases the
   /// tables but leaves both streams to the caller.
   /// </summary>
   public class EkStream : IDisposable 
   { 
      internal Stream FStream; 
      internal Stream FOutStream; 
      internal EkBaseRTFReport FOwner; 
      /// <summary>
      /// Input length, taken once in the constructor; every end-of-input test in this class
      /// compares Position with it, so growth of the input after construction is not seen.
      /// </summary>
      internal int FSize; 
      internal EKkwType Fkw; 
      /// <summary>
      /// Text held back from output: an opening brace, plus \* when a destination marker follows
      /// it. Write flushes it before the next output, and the group handlers clear it so a skipped,
      /// copied or parsed group leaves no stray brace.
      /// </summary>
      internal string FPreWrite; 
      /// <summary>
      /// Exact text of the last token, including a consumed delimiter space; its length is how far
      /// ReadNext advances the stream.
      /// </summary>
      internal string FLastRead; 
      /// <summary>
      /// Control word with its leading backslash but without its parameter.
      /// </summary>
      internal string FLastKey; 
      /// <summary>
      /// Numeric parameter digits, with a leading '-' if present; empty when the control word had
      /// none.
      /// </summary>
      internal string FLastParam; 
      /// <summary>
      /// Either empty or a single space, the only delimiter ReadNext consumes with a control word.
      /// </summary>
      internal string FLastDelimeter; 
      /// <summary>
      /// Output position recorded by ProcessSaveRun for the last \par, -1 until one is written.
      /// </summary>
      internal long FLastParPosition; 
      internal string FLastParDelimeter; 
      /// <summary>
      /// Input positions of the '{' of each open group, innermost at FStackCur; grown one slot at a
      /// time by Push.
      /// </summary>
      internal int[] FPositionStack = null; 
      internal int FStackSize; 
      /// <summary>
      /// Index of the top entry; -1 means the stack is empty.
      /// </summary>
      internal int FStackCur; 
      /// <summary>
      /// Default font number as read from the input by ProcessSkipRun; empty is treated as 0.
      /// </summary>
      internal string FDefFont; 
      /// <summary>
      /// The default font number after remapping through FontTable, written after \plain.
      /// </summary>
      internal string FNewDefFont; 
      // Таблицы параметров 
      internal EKStyleStrings FStyleTable; 
      /// <summary>
      /// Mapping tables from input numbers to output numbers, filled by the Read*Table methods and
      /// consulted by ProcessSaveChange.
      /// </summary>
      internal EKFontStrings FFontTable; 
      internal EKColorStrings FColorTable; 
      protected internal bool Disposed_ = false; 
      // 
      // Собственные внутренние методы 
      // 
      protected internal void SetOutStream(Stream Value) 
      { FOutStream = Value; } 
 
      // Стековые методы 
      // Положить в стек 
      protected internal bool Push() 
      { 
         bool Result=true; 
         try 
         { 
            // c is the slot the new entry goes into; when it reaches the capacity the array grows
            // by one.
            int c = FStackCur + 1; 
            if (!(FStackSize > c)) // Проверить обрамление в стеке 
            { // Увеличить стек 
               Array.Resize<int>(ref FPositionStack, FStackSize + 1); 
               FStackSize = FStackSize + 1; 
            } 
            FStackCur = FStackCur + 1; 
            // Process calls this right after ReadNext consumed the '{', so Position - 1 is the
            // brace itself, where the block handlers later rewind to.
            FPositionStack[FStackCur] = (int)FStream.Position - 1; 
         }catch 
         {Result=false;} 
 
         return Result; 
      } 
 
      // Взять из стека 
      protected internal int Pop() 
      { 
         int Result; 
         // An empty stack yields -1, which the block handlers treat as no open group and return
         // false.
         if (FStackCur > -1) 
         { 
            Result = FPositionStack[FStackCur]; 
            FStackCur = FStackCur - 1; 
         } 
         else 
            Result = -1; 
         return Result; 
      } 
 
      // Функция разбора входного потока 
      // возвращает очередной токен 
      protected internal EKkwType ReadNext() 
      { 
         // kwNone is returned at end of input, at a NUL byte, for a lone trailing backslash and
         // for a truncated \' escape; Process stops on it.
         EKkwType Result=EKkwType.kwNone; 
         int readPosition; 
         char c; 
         byte n; 
         int i, m;  // Переменные цикла 
         // Область для хранения прочитанных из входного потока данных 
         EkGetMem Buffer = null; 
         // Инициализация результата 
         FLastRead = ""; 
         FLastKey = ""; 
         FLastParam = ""; 
         FLastDelimeter = ""; 
         // At end of input the token fields stay cleared and nothing is read.
         if (!(FStream.Position < FSize)) return Result; 
 
         try 
         { 
            // Инициализация переменых 
            Buffer = new EkGetMem(100); 
            // Start of the token; after classification the stream is set back to here plus the
            // token length, so the bytes read ahead are not consumed.
            readPosition = (int)FStream.Position; 
            // Попытка чтения из входного потока данных 
            n = (byte)FStream.Read(Buffer.Mem, 0, 100); 
            if(n>0) 
            { 
               c = Buffer[0]; 
               switch (c) 
               { 
                  case '{':     // {, } - ограничители группы 
                     Result = EKkwType.kwOpen; 
                     FLastRead = "{"; 
                     break; 
                  case '}': 
                     Result = EKkwType.kwClose; 
                     FLastRead = "}"; 
                     break; 
                  case '\\':    // Команды 
                     // At least one byte follows the backslash.
                     if (n > 1) // Если в буфере что-то есть 
                     { 
                        c = Buffer[1]; 
                        if (AldaTec.AldaTec.Letter(c))
                        { 
                           // i is always one past the index of c (c == Buffer[i - 1]); once i
                           // passes n, c becomes '\0' so the letter and digit scans stop.
                           i = 2; FLastRead = "\\"; 
                           while ((AldaTec.AldaTec.Letter(c)) && (i <= n)) 
                           { FLastRead = FLastRead + c; i = i + 1; if (i > n) c = '\0'; else c = Buffer[i - 1]; } 
                           FLastKey = FLastRead;   // Присвоить ключ 
                           // Worked example: for '\fs24 x', FLastKey = '\fs', FLastParam = '24',
                           // FLastDelimeter = ' ', FLastRead = '\fs24 ' and the stream advances 6
                           // bytes; for '\li-360' the parameter is '-360'.
                           if (c == '-' && i <= n) { FLastParam = FLastParam + '-'; i = i + 1; if (i > n) c = '\0'; else c = Buffer[i - 1]; } 
                           while ((AldaTec.AldaTec.Digit(c))&& (i <= n)) 
                           { FLastParam = FLastParam + c; i = i + 1; if (i > n) c = '\0'; else c = Buffer[i - 1]; } 
                           FLastRead = FLastRead + FLastParam; // Присвоить параметр 
                           // Only a space is swallowed as delimiter; any other following byte
                           // starts the next token.
                           if (c == ' ') { FLastRead = FLastRead + ' '; FLastDelimeter = " "; } 
                           Result = EKkwType.kwKeyWord;   
                        } 
                        else switch (c) 
                        { 
                           // Шест. значение вида 
                           case '\'': 
                              // Both hex digits are present; they are copied as they are.
                              if (n > 3) 
                              { 
                                 Result = EKkwType.kwHexChar; 
                                 FLastRead = "\\'" + Buffer[2] + Buffer[3];   // hh 
                              } 
                              else 
                              { 
                                 // A truncated escape at the end of the data yields kwNone, which
                                 // ends Process.
                                 Result = EKkwType.kwNone; 
                                 FLastRead = "\\'"; 
                                 if (n == 3) FLastRead = FLastRead + Buffer[2]; 
                              } 
                              break; 
                           case '\\': 
                           case '~': 
                           case '-': 
                           case '_': 
                           case '{': 
                           case '}': 
                              // Escaped braces and backslash and the other control symbols pass
                              // through as two-character tokens.
                              Result = EKkwType.kwKeyChar; 
                              FLastRead = "" + Buffer[0] + c; 
                              break; 
                           case '*': 
                              // Process appends this to the pending '{' so it is written or
                              // dropped together with that group.
                              Result = EKkwType.kwKeyDest; 
                              FLastRead = "\\*"; 
                              break; 
                           default: 
                              Result = EKkwType.kwKeyChar; 
                              FLastRead = "" + Buffer[0] + c; 
                              break; 
                        } 
                     } 
                     else 
                     { 
                        Result = EKkwType.kwNone; 
                        FLastRead = "\\"; 
                     } 
                     break; 
                  // A NUL byte gives an empty FLastRead, so the position does not advance and
                  // Process stops here.
                  case '\0': 
                     Result = EKkwType.kwNone; 
                     FLastRead = ""; 
                     break; 
                  default: 
                     Result = EKkwType.kwChar; 
                     FLastRead = "" + c; 
                     break; 
               } 
               m = FLastRead.Length; 
               // E.g. reading '{\rtf1' consumes only the one-byte '{' token.
               FStream.Position = readPosition + m; 
            } 
         } 
         finally 
         { 
            // Удалить буфер ввода, если он создан 
            if (Buffer != null) 
               Buffer.Destroy(); 
         } 
         return Result; 
      } 

      // Функция поиска последовательности 
      protected internal bool SeekStr(string FTests) 
      { 
         // count is the zero-based index of the block being scanned, from which the match offset
         // is rebuilt. An empty pattern or an input shorter than the pattern returns false with
         // the position unchanged.
         int count = -1;   // Число просмотренных блоков 
         // Получить длину образца FTests 
         int tslen = (FTests != null) ? FTests.Length : 0; 
         // Инициализация результата 
         bool found = false; 
 
         // Restored when the pattern is not found.
         int rp = (int)FStream.Position; // Сохранить старую позицию 
         // Исходные параметры - размер блока чтения 
         const int blen = 1000; 
         // Сравнить размах потока с образцом 
         if (tslen != 0 && !((FSize < tslen))) 
         { 
            // Создать буфер из полученных в блоках данных 
 
            EkGetMem Buffer = new EkGetMem(blen + tslen - 1); 
            // Начало цикла 
            int cnt2 = 0; 
            int h = 0; 
            // Each pass reads blen + tslen - 1 bytes and then steps back tslen - 1, so blocks
            // start blen bytes apart and overlap enough to catch a match that straddles two
            // blocks; with a 3-byte pattern it reads 1002 bytes, steps back 2, and the next block
            // starts at rp + 1000.
            while ((!found) && (FStream.Position < FSize)) 
            { 
                  count = count + 1; 
                  // 
                  cnt2 = FStream.Read(Buffer.Mem, 0, blen + tslen - 1); 
                  // Only offsets where the whole pattern lies inside the bytes read are tried; on
                  // a match h keeps the offset within the current block.
                  for (h = 0; h + tslen - 1 < cnt2; h++) 
                  { 
                     // Сравнить первый байт 
                     if (FTests[0] == Buffer[h]) 
                     { 
                        // Сравнить остальные 
                        found = true; 
                        for (int cnt = 1; cnt <= tslen-1; cnt++) 
                        { 
                           if (FTests[cnt] != Buffer[h + cnt]) 
                           { found = false; break; }  
                        } 
                        // Проверить результат аналогии 
                        if (found) break; 
                     } 
                  } 
               // Установить указатель в потоке для сохранения хвоста от конца 
               // до True- совпадения 
               if (FStream.Position < FSize) 
                  FStream.Position = FStream.Position - (tslen - 1); 
            } 
            // Конец цикла 
            // Ликвидировать буфер 
            Buffer.Dispose(); 
 
            // Результат поиска - переместить указатель на начало блока 
            // с result в потоке 
            if (found) 
               FStream.Position = rp + (count * blen) + h; 
            else 
               FStream.Position = rp; 
         } 
         // On success the stream stands on the first byte of the match, rp + count * blen + h; a
         // match 5 bytes into the second block lands at rp + 1005.
         return found; 
      } 
      // Функция выделения группы токенов 
      protected internal bool ReadGroup(ref EkGetMem Buffer, ref int Count) 
      { 
         // Инициализация результата 
         bool Result = false; 
         const int BlockSize=500; 
         // Локальные переменные 
         int cnt = -1; 
         // Brace depth; a brace right after a backslash is not counted.
         int level = 0; 
         int n=0; 
         char c = ' '; 
         char prev = ' '; 
         int cnt2 = 0; 
         // Установить счетчик в 0 
         Count = 0; 
         // One 500-byte block per pass; they are joined into one buffer once the closing brace is
         // found.
         EkGetMem[] Buffers=null; 

         // Инициализация буферов
         Buffer = null; 
         // Проверить возможность чтения из файла 
         if (!(FStream.Position >= FSize)) 
         { 
            int rPosition = (int)FStream.Position;   // Сохранить старую позицию 
            // Создать набор буферов  
            try{ 
            // The stream must stand on the group's '{'. On another byte the depth stays 0 and the
            // scan stops after one byte with Count 1, which the table readers treat as too short;
            // on a '}' the depth drops to -1 and the position is restored.
            do 
            { 
               // Another block is read while the group is still open and input remains.
               cnt2 = 0; 
               EkGetMem mem = new EkGetMem(BlockSize); 
               // Добавить один эл. набор 
               cnt = cnt + 1; 
               Array.Resize<EkGetMem>(ref Buffers, cnt+1); 
               Buffers[cnt]=mem; 
               // Прочитать 
               n= FStream.Read(Buffers[cnt].Mem, 0, BlockSize); 
               // The scan stops at depth 0 or at the end of this block's bytes; cnt2 is then the
               // number of bytes of this block that belong to the group.
               while(true) 
               { 
                  c = Buffers[cnt][cnt2];  
                  // Сравнить - "{" 
                  if ((c == '{') && (prev != '\\')) level = level + 1; 
                  // Сравнить с - "}" 
                  if ((c == '}') && (prev != '\\')) level = level - 1; 
                  cnt2 = cnt2 + 1; prev = c; 
                  if (!((level > 0) && (cnt2 != BlockSize) && (cnt2 != n))) break; 
               } 
            }while((level > 0) && (FStream.Position < FSize)); 
 
            // Проверить флаг окончания просмотра- появление сигнала окончания 
            if (level == 0 && n > 0) 
            { 
               // Переключить указатель в файле      
               FStream.Position = FStream.Position - (n - cnt2); 
               // Определить число просмотренных символов 
               Count = cnt * BlockSize + cnt2; 
               // Создать буфер 
               Buffer = new EkGetMem(Count + 1); 
               // The stream was moved back over the n - cnt2 unscanned bytes, so it stands just
               // past the closing brace. Example: a 1200-byte group spans three blocks, cnt = 2
               // and cnt2 = 200, Count = 2 * 500 + 200 = 1200; blocks 0 and 1 are copied whole and
               // block 2 up to its 200th byte.
               for (int cnt1 = 0; cnt1 <= cnt - 1; cnt1++) 
               { 
                  Array.Copy(Buffers[cnt1].Mem, 0, Buffer.Mem, cnt1 * BlockSize, BlockSize); 
               } 
               // Скопировать остаток 
               Array.Copy(Buffers[cnt].Mem, 0, Buffer.Mem, cnt * BlockSize, cnt2); 
 
               // Count includes both outer braces; the extra slot holds a '\0' terminator. The
               // caller owns Buffer and disposes it.
               Buffer[Count] = '\0'; 
 
               Result = true; 
            } 
            else // Цепочка не найдена 
            { 
               // Unclosed group: position restored, Buffer left null and Count 0.
               FStream.Position = rPosition; // Переключить указатель 
            } 
            } 
            finally  
            { 
               // Выгрузить буфер 
               foreach(EkGetMem n1 in Buffers) 
               { 
                  // Освобождение памяти 
                  n1.Dispose(); 
               } 
            } 
         } 
         return Result; 
      } 

      // Пропуск группы 
      protected internal bool SkipGroup() 
      { 
         // Инициализация результата 
         bool Result = false; 
         // cnt is the byte count of the last block read, cnt2 how many of them were scanned.
         int cnt = 0;   // счетчик символов 
         // Brace depth, escaped braces excluded.
         int summ = 0; 
         int cnt2 = 0; 
         char c = ' '; 
         char prev = ' '; 
         const int blen=1000; 
 
         if (FStream.Position >= FSize) 
            return Result; // Если достигнут конец файла 
 
            // Создать память для буфера 
         EkGetMem Buffer=null; 
         try
         { 
            Buffer = new EkGetMem(blen); 
 
            // Цикл поиска конца группы 
            while (FStream.Position < FSize) 
            { 
               cnt2 = 0; 
               // 
               cnt= FStream.Read(Buffer.Mem, 0, blen); 
               while(true) 
               { 
                  c = Buffer[cnt2]; 
                  // Сравнить - "{" 
                  if ((c == '{') && (prev != '\\')) 
                     summ = summ + 1; 
                  // Сравнить с - "}" 
                  if ((c == '}') && (prev != '\\')) 
                     summ = summ - 1; 
                  cnt2 = cnt2 + 1; 
                  prev = c; 
                  if (!((summ > 0) && (cnt2 != blen) && (cnt2 != cnt))) break; 
               } 
               // Depth back to 0, or below when the scan started on a '}'.
               if (summ <= 0) break; 
            } 
            // On success the stream is moved back over the unscanned rest of the last block and
            // stands just past the closing brace. An unclosed group or a start on '}' returns
            // false with the stream where the scan ended.
            if (summ == 0) 
            { 
               // 
               if (cnt > 0) 
               { 
                  // Вернуть указатель поиска 
                  FStream.Position = FStream.Position - (cnt - cnt2); 
                  // 
                  Result = true; 
               } 
            } 
         } 
         finally 
         { 
            // Удалить память потока 
            if(Buffer!=null) 
               Buffer.Dispose(); 
         } 
         return Result; 
      } 

      // Сохранить группу 
      // Сохранить группу токенов (мелкую, т.е. всех уровней влож.) 
      protected internal bool SaveGroup() 
      { 
         bool Result = false; 
         const int BlockSize = 1000; 
         // count is the zero-based index of the last block read, level the brace depth.
         int count = -1, cnt2 = 0, level = 0; 
         int cnt = 0; 
         char c = ' '; 
         char prev = ' '; 
         // Will hold the group start: the scan only measures the group, and the stream comes back
         // here before copying.
         int n; 
          
         // Если достигнут конец файла 
         if (FStream.Position >= FSize) 
            return Result; 
         // Сохранить позицию 
         n = (int)FStream.Position; 
         EkGetMem Buffer=null; 
         // Создать память 
         try{ 
            Buffer = new EkGetMem(BlockSize); 
            // Цикл поиска конца группы 
            while(true) 
            { 
               cnt2 = 0; 
               // 
               count = count + 1; 
               cnt= FStream.Read(Buffer.Mem,0,BlockSize); 
               while(true) 
               { 
                  c = Buffer[cnt2]; 
                  // Если c=- "{" 
                  if ((c == '{') && (prev != '\\')) level = level + 1; 
                  // Если c=- "}" 
                  if ((c == '}') && (prev != '\\')) level = level - 1; 
                  cnt2 = cnt2 + 1; 
                  prev = c; 
                  if (!((level > 0) && (cnt2 != BlockSize) && (cnt2 != cnt))) break; 
               } // end while 
               // Выход из цикла 
               if (level <= 0) break; 
               if (FStream.Position >= FSize) break; 
            } // end while 
            // Back on the '{' so the copy starts at the group's first byte; on failure the stream
            // stays here.
            FStream.Position = n; 
            // Если нужная конструкция найдена 
            if (level == 0) 
            { 
               // Copies the whole group verbatim, braces included, count * 1000 + cnt2 bytes; a
               // 1500-byte group gives count 1 and cnt2 500.
               if (cnt > 0) 
               { 
                  // Сохранить конструкцию 
                  AldaTec.AldaTec.CopyStream(FStream,FOutStream,count * BlockSize + cnt2); 
                  Result = true; 
               } 
            } 
         } 
         finally{ 
            // Ликвидировать блок 
            if(Buffer!=null) 
               Buffer.Dispose(); 
         } 
         return Result; 
      } 
 
      // Поискать KeyWord в таблице 
      protected internal int FindKeyWord() 
      { 
         // Начало цикла
         int Result = -1;
         // The key is lowered and keeps its backslash. Binary search: kwtable must be sorted in
         // the order String.Compare gives.
         string key = FLastKey.ToLower(); 
         int f = 0; 
         // f and l are inclusive bounds.
         int l = RalraFen.kwtable.Length - 1;
         int m;
         string n;
         while(true) 
         { 
            // Math.Round rounds halves to even: l - f = 3 gives m = f + 2, and l - f = 5 also
            // gives m = f + 2.
            m = (int)(f + Math.Round((double)(l - f) / 2)); 
            n = RalraFen.kwtable[m].n; 
            if (String.Compare(key, n) == 0)
            { 
               f = m; break;
            } 
            else 
            { 
               // Сравнение 
               if (String.Compare(key, n) < 0) 
                  l = m; 
               else 
                  f = m; 
            } 
            // Bounds move to m rather than past it, so the loop stops once f and l are adjacent or
            // equal, and both are checked below.
            if (l - f < 2) break; 
         } 
         // Конец цикла 
         // 
         if (String.Compare(key, RalraFen.kwtable[f].n) == 0) 
            Result = f; 
         else 
            if (String.Compare(key, RalraFen.kwtable[l].n) == 0) 
               Result = l; 
         // -1 when neither remaining bound matches.
         return Result; 
      } 

      // Прочитать таблицу форматов (шрифты)
      protected internal bool ReadFontTable()
      { 
         // Инициализация результата 
         EkGetMem Buffer = null;
         int Count = 0;
         // Прочитать всю заполненную группу
         bool Result = ReadGroup(ref Buffer, ref Count);
         // 
         if (!(Result && Count >= 17)) 
         { 
            // Group not found or shorter than 17 bytes: no fonts are read.
            Result = false; 
            return Result; 
         } 
 
         try 
         { 
            // Инициализация переменных 
            int s = 1; 
            // Пройти таблицу и преобразовать ее в рабочую таблицу 
            while(s < Count - 1) 
            { 
               // 
               char c  = ' '; 
               // Skip to the next nested '{'; s starts at 1 to step over the table's own brace.
               while ((s < Count) && (c != '{')) 
               { 
                  c = Buffer[s]; 
                  s = s + 1; 
               // Если найдена группа 
               } 
               if ((c == '{')) 
               { 
                  // Copy one nested group, braces included, tracking depth so inner groups stay
                  // within the entry; each entry reaches FontTable.AddNew as one string.
                  int level = 1; 
                  string Param = "{"; 
                  while ((s < Count) && (level > 0)) 
                  { 
                     char c2 = Buffer[s]; 
                     Param = Param + c2; 
                     if (c2 == '{') level = level + 1; 
                     if (c2 == '}') level = level - 1; 
                     s = s + 1; 
                  } 
                // Result ends as the outcome of the last entry added, or false when bytes other
                // than the final '}' follow the last entry without another '{'.
                Result = FontTable.AddNew(Param); 
               } 
               else Result = false; 
               // 
            } 
            // No default font seen: 0 is used. FDefFont must be numeric for Convert.ToInt32.
            if (String.Compare(FDefFont, "") == 0) FDefFont = "0"; 
            FNewDefFont = FontTable.Old2New(Convert.ToInt32(FDefFont)).ToString().Trim(); 
         } 
         finally 
         { 
            // Освободить память буфера данных 
            Buffer.Dispose(); 
         } 
         return Result; 
      } 

      // Прочитать таблицу цветов
      protected internal bool ReadColorTable()
      { 
         EkGetMem Buffer = null;
         int Count = 0;
         // Код функции 
         // Прочитать всю заполненную группу
         bool Result = ReadGroup(ref Buffer, ref Count);
         // 
         if (!(Result && Count >= 12)) 
         { 
            // Group not found or shorter than 12 bytes: no colors are read.
            Result = false; 
            return Result; 
         } 
 
         try 
         { 
            // Инициализация переменных 
            int i = 10;       // Пропустить rtf заголовок таблицы цветов 
            // Index of the color in the input table, from 0; parsing starts at index 10, just past
            // the 10 characters '{\colortbl'.
            int counter = 0; 
            // Цикл прохода по строке входных данных 
            while(i < Count) 
            { 
               // Начать цикл накопления 
               char c = ' '; 
               string Param = ""; 
               // Collect up to and including the next ';'. Example:
               // '{\colortbl;\red255\green0\blue0;}' yields ';' as color 0 and
               // '\red255\green0\blue0;' as color 1; the closing '}' has no ';' and is dropped.
               while ((i < Count) && (c != ';')) 
               { 
                  c = Buffer[i]; 
                  Param = Param + c; 
                  i = i + 1; 
               } 
               // результат 
               if (c == ';') 
               { 
                  // Result is the outcome of the last color added, or stays true when no entry is
                  // found.
                  Result = ColorTable.AddNew(counter, Param); 
                  counter = counter + 1; 
               } 
               // 
               // 
           } 
         } 
         finally 
         { 
            // Ликвидировать буфер 
            Buffer.Dispose(); 
         } 
         return Result; 
      } 

      // Прочитать таблтцу стилей
      protected internal bool ReadStyleSheet()
      {
         // Инициализация результата 
         EkGetMem Buffer = null;
         int Count = 0;
         // Прочитать всю заполненную группу
         bool Result = ReadGroup(ref Buffer, ref Count);
         // 
        
         if (!(Result && (Count >= 18))) 
         { 
            // Unlike the font table, a found but shorter-than-18-byte group returns true without
            // entries.
            return Result; 
         } 
 
         try 
         { 
 
            int s = 1; 
            // Пройти таблицу и преобразовать ее в рабочую таблицу 
            while(s < Count - 1) 
            { 
               // Найти начало группы 
               char c = ' '; 
               // Skip to the next nested '{'.
               while ((s < Count) && (c != '{')) 
               { 
                  c = Buffer[s]; 
                  s = s + 1; 
               } 
               // Если начало найдено, проинициализировать результат 
               if (c == '{') 
               { 
                  // Depth of the current entry, so inner groups stay part of it.
                  int l = 1; 
                  // Результат
                  string Param = "{"; 
                  while ((s < Count) && (l > 0)) 
                  { 
                     char c2 = Buffer[s]; 
                     Param = Param + c2; 
                     if (c2 == '{') l = l + 1; 
                     if (c2 == '}') l = l - 1; 
                     s = s + 1; // Увеличить счетчик накопления 
                  } 
                  Result = StyleTable.AddNew(Param); 
               } 
               else 
                  Result = false; 
            } 
         } 
         finally 
         { 
            // Выгрузить буфер 
            Buffer.Dispose(); 
         } 
         // Runs after all entries are added, so the whole sheet is known.
         StyleTable.CorrectNewStyles(); 
         return Result; 
      } 

      #region Write wrappers
      /// <summary>
      /// Pending FPreWrite text is encoded and written first, then s, both in
      /// FOwner.FWriteEncoding; a null or empty s writes only the pending text.
      /// </summary>
      protected internal void Write(string s)
      {
         var cntWrite = FPreWrite!=null ? FPreWrite.Length : 0;
         if(cntWrite > 0)
         {
            var cb = FOwner.FWriteEncoding.GetBytes(FPreWrite);
            FOutStream.Write(cb, 0, cb.Length);
            FPreWrite = "";
         }

		   cntWrite = s!=null ? s.Length : 0;
		   if(cntWrite > 0)
		   {
			   var cb = FOwner.FWriteEncoding.GetBytes(s);
			   FOutStream.Write(cb, 0, cb.Length);
		   }
      }
      #endregion

      /// <summary>
      /// proc 1 records the parameter as the input's default font number for ReadFontTable; other
      /// procs drop the control word. Returns true.
      /// </summary>
      protected internal bool ProcessSkipRun(ushort proc)
      {
         // Инициализация результата 
         bool Result = true; 
         // Попытаться найти в инф. токенах шрифт по умолчанию 
         if (proc == 1) FDefFont = FLastParam; 
 
         return Result; 
      } 
      #region EKkwType proc handlers
      /// <summary>
      /// Rewrites a control word whose number refers to a table entry, passing the number through
      /// that table's Old2New and keeping the delimiter; '\cb3 ' with color 3 mapped to 5 becomes
      /// '\cb5 '. FLastParam must be an integer, an empty one makes Convert.ToInt32 throw. Unlisted
      /// procs write nothing.
      /// </summary>
      protected internal bool ProcessSaveChange(ushort proc)
      { 
         // Инициализация результата 
         bool Result = true; 
 
         switch (proc) 
         { 
            case 6: /* Charset */ 
               // Сохранить код распознанного семейства шрифтов 
               Write("\\f" + FontTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim() + FLastDelimeter); 
               break; 
            case 7: /* Background color */ 
               // Сохранить код распознанного цвета фона 
               Write("\\cb" + ColorTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim() + FLastDelimeter); 
               break; 
            // Keeps the original control word from FLastKey; only its number is remapped.
            case 8: /* Foreground color */ 
               // Сохранить код распознанного цвета текста 
               Write(FLastKey + ColorTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim() + FLastDelimeter); 
               break; 
            case 9: /* StyleTable */ 
               // Сохранить код распознанного стиля 
               Write("\\s" + StyleTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim() + FLastDelimeter); 
               break; 
            case 10: /* CHStyle */ 
               // Сохранить код распознанного стиля шрифта 
               Write("\\cs" + StyleTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim() + FLastDelimeter); 
               break; 
            case 11: /* DocStyle */ 
               // Сохранить код распознанного стиля документа 
               Write("\\ds" + StyleTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim() + FLastDelimeter); 
               break; 
            // \plain is followed by the remapped default font so the following text uses it.
            case 12: /* Plain */ 
               // Сохранить код распознанного шрифта по умолчанию 
               Write("\\plain\\f" + FNewDefFont + FLastDelimeter); 
               break; 
            case 13: /* Highlight */ 
               // Сохранить код распознанного выделенного цвета 
               Write("\\highlight" + ColorTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim() + FLastDelimeter); 
               break; 
            // Inside a table \line is written, elsewhere \row.
            case 14: /* Line */ 
               // Сохранить код распознанного завершения текущей строки 
               if (FOwner.InTable) 
                  Write("\\line" + FLastDelimeter); 
               else 
                  Write("\\row" + FLastDelimeter); 
               break; 
            case 15: /* pnf */ 
               // Сохранить код распознанного шрифта списка 
               Write("\\pnf" + FontTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim() + FLastDelimeter); 
               break; 
            // Inside a table \intbl is added after \pard.
            case 16: /* pard */ 
               // Если мы в строке, если не то отступы в Word сохраняются от края слова 
               // до нужного отступа, что недопустимо, поэтому разделяем.
               if (FOwner.InTable) 
                  Write("\\pard\\intbl" + FLastDelimeter); 
               else 
                  Write("\\pard" + FLastDelimeter); 
               break; 
            // Dropped inside a table, written verbatim elsewhere.
            case 17: /* Tx */ 
               // Сохранить код распознанного отступа 
               // В таблицу не лезет в случае кривых отступов (19.4см).
               // Считается, что задача в настоящее время зачисляется больше в область совместимости Word-а,
               // нежели проблем из-за неграмотно построеннл рабочего шаблона.
               if(!FOwner.InTable)
                  Write(FLastRead); 
               break; 
            case 19: /* TS */ 
               Write("\\ts" + StyleTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim() + FLastDelimeter); 
               break; 
         } 
         return Result; 
      }

      protected internal bool ProcessSaveRun(ushort proc)
      { 
         // Инициализация результата 
         bool Result = true; 
         // 
         if (proc == 18) 
         { 
            // Taken before Write flushes pending text, so when a '{' is pending this points at
            // that brace rather than at \par.
            FLastParPosition = FOutStream.Position;
            FLastParDelimeter = FLastDelimeter; 
            Write("\\par" + FLastDelimeter); // Нужно сохранять во времен. буфере, есть вероятность что это конец строки
         } 
         return Result; 
      } 

      protected internal bool ProcessReadBlockRun(ushort proc)
      { 
         // Pops the '{' position pushed for the current group and rewinds there; the table reader
         // then consumes the whole group past its '}', so Process never sees that brace and this
         // pop keeps the stack balanced.
         int readPosition = Pop(); 
         // Если сохр. позиция найдена 
         if (readPosition > -1) 
         { 
            bool Result = false; 
            // Вернуть позицию указателя 
            FStream.Position = readPosition; 
            // The held-back '{' and any '\*' belong to the table group, which is not written.
            FPreWrite = ""; 
            // 
            switch (proc) 
            { 
               case 2: /* Table */ 
                  Result = ReadFontTable(); 
                  break; 
               case 4: /* ColorTable */ 
                  Result = ReadColorTable(); 
                  break; 
               case 5: /* StyleSheet */
                  Result = ReadStyleSheet(); 
                  break; 
            } 
            // An unlisted proc gives false with the stream left on the '{'.
            return Result; 
         } 
         else 
            return false; 
      } 

      protected internal bool ProcessSkipBlock()
      { 
         // Same rewind as ProcessReadBlockRun; the whole group, braces included, is dropped from
         // output.
         int readPosition = Pop(); 
         // Если был найден маркер в стеке 
         if (readPosition > -1) 
         { 
            // Вернуть маркер в файле 
            FStream.Position = readPosition; 
            FPreWrite = ""; 
            // 
            return SkipGroup(); 
         } 
         else 
            return false; 
      } 
      protected internal bool ProcessSaveBlock()
      { 
         int readPosition = Pop(); 
         // Если мы обнаружили маркер в стеке 
         if (readPosition > -1) 
         { 
            // Вернуть маркер в файле
            FStream.Position = readPosition; 
            // SaveGroup copies from the '{' itself, so the pending brace would otherwise appear
            // twice.
            FPreWrite = ""; 
            // 
            return SaveGroup(); 
         } 
         else 
            return false; 
      } 

      protected internal bool ProcessKeyWord()
      { 
         // Инициализация результата 
         bool Result = true; 
         // 
         int n = FindKeyWord(); 
         EKkwActionMethod am; 
         ushort proc; 
         // Unknown control words are handled as amSkip.
         if (n == -1) // Ключевое слово не найдено 
         { 
            am = EKkwActionMethod.amSkip; 
            proc = 0; 
         } 
         else 
         { 
            am = RalraFen.kwtable[n].a; 
            proc = RalraFen.kwtable[n].proc; 
         } 
         // Анализ команды 
         switch (am) 
         { 
            // A dropped control word that swallowed a space becomes a carriage return, which RTF
            // readers ignore as text but which still ends a control word written just before.
            case EKkwActionMethod.amSkip: 
               // Пропустить 
               if(String.Compare(FLastDelimeter," ") ==0) 
                  Write("\r"); 
               break; 
            // Verbatim, parameter and delimiter included.
            case EKkwActionMethod.amSave: 
               //Сохранить Last в выходном потоке 
               Write(FLastRead); 
               break; 
            case EKkwActionMethod.amSaveChange: 
               // 
               ProcessSaveChange(proc); 
               break; 
            case EKkwActionMethod.amSaveRun: 
               // 
               ProcessSaveRun(proc);
               break; 
            case EKkwActionMethod.amSkipRun: 
               // 
               ProcessSkipRun(proc); 
               break; 
            case EKkwActionMethod.amSkipBlock: 
               ProcessSkipBlock(); 
               break; 
            case EKkwActionMethod.amSaveBlock: 
               // 
               ProcessSaveBlock(); 
               break; 
            case EKkwActionMethod.amReadBlockRun: 
               // 
               // Если возврат по многим указателям 
               ProcessReadBlockRun(proc);
               break; 
            // Dropped inside a table, written verbatim elsewhere.
            case EKkwActionMethod.amSkipInTable: 
               // Если мы сохроняем тк записи таблице формата rtf, то последующая 
               // адекватная начальная инициализация дат теряется. 
               // Поэтому такие параметры будут пропускаться в таблице и сохраняется у общих вызовов.
               if(!FOwner.InTable) 
                  Write(FLastRead); 
               break; 
         } 
         // 
         return Result; 
      }
#endregion

      #region public properties
      /// <summary>
      /// Must be set before Process, which returns false while it is null.
      /// </summary>
      public Stream OutStream
      {
         get { return FOutStream; }
         set { SetOutStream(value); }
      }
      public EKStyleStrings StyleTable 
      { 
         get { return FStyleTable; }
      }
      public EKColorStrings ColorTable 
      { 
         get { return FColorTable; }
      }
      public EKFontStrings FontTable 
      { 
         get { return FFontTable; }
      }
      #endregion

      // Конструктор
      public EkStream(EkBaseRTFReport Owner, Stream Source)
      { 
         // Создать потоки поддержки 
         FStream = Source;   
         FOwner = Owner; 
         FOutStream = null; 
         // Fixed here; later growth of the source is not seen.
         FSize = (int)FStream.Length; 
         // Проинициализировать переменные 
         Fkw = EKkwType.kwNone; 
         FPreWrite = ""; 
         FLastRead = ""; 
         FLastKey = ""; 
         FLastParam = ""; 
         FLastDelimeter = ""; 
         FPositionStack = null; 
         FStackSize = 0; 
         // -1 marks an empty position stack.
         FStackCur = -1; 
         FLastParPosition = -1; 
         FLastParDelimeter = ""; 
         FDefFont = ""; 
         FNewDefFont = ""; 
         // Создать таблицы соответствий параметров          
         FFontTable=new EKFontStrings(this); 
         FColorTable = new EKColorStrings(this); 
         FStyleTable = new EKStyleStrings(this); 
      } 

      /// <summary>
      /// Returns false only when OutStream is unset, otherwise true once the token loop ends.
      /// </summary>
      public bool Process() 
      { 
         // Инициализация результата 
         bool Result; 
         if (FOutStream == null) return false; 
         else Result = true; 
         EKkwType temp; 
         do 
         { 
            temp = ReadNext(); 
            switch (temp) 
            { 
               case EKkwType.kwOpen:
                  // Records the brace's input position for the block handlers.
                  Push(); 
                  // Text still pending, such as the first brace of '{{', is written now, and the
                  // new '{' is held back so a following destination keyword can drop its whole
                  // group.
                  if ((FPreWrite!=null ? FPreWrite.Length : 0) > 0) 
                  {
                     byte[] cb = FOwner.FWriteEncoding.GetBytes(FPreWrite);
                     FOutStream.Write(cb, 0, cb.Length);
                  }
                  // Запомнить открывающую скобку
                  FPreWrite = "{";
                  break; 
               // Balances the Push of the matching '{'; Write first flushes a pending '{', so an
               // empty group '{}' is kept.
               case EKkwType.kwClose: 
                  Pop(); 
                  Write(FLastRead); 
                  break; 
               // '\*' joins the pending brace.
               case EKkwType.kwKeyDest: 
                  FPreWrite = FPreWrite + FLastRead; 
                  break; 
               case EKkwType.kwKeyWord: 
                  ProcessKeyWord(); 
                  break; 
               case EKkwType.kwKeyChar: 
                  Write(FLastRead); 
               break; 
               case EKkwType.kwHexChar: 
                  Write(FLastRead); 
               break; 
               case EKkwType.kwChar: 
                  Write(FLastRead); 
               break; 
            } 
         }while(!((temp == EKkwType.kwNone))); 
         return Result; 
      } 

      public void Dispose() 
      { 

         // Second and later calls do nothing.
         if (Disposed_) 
         { 
         } 
         else 
         { 
            // Only the stack and the three tables are released; the input and output streams stay
            // open.
            FPositionStack = null; 
            FFontTable.Destroy(); 
            FColorTable.Destroy(); 
            FStyleTable.Destroy(); 
            Disposed_ = true; 
         } 
      } 

      /// <summary>
      /// Same as Dispose.
      /// </summary>
      public virtual void Destroy() 
      { 
         Dispose(); 
      } 
   } 
} 
