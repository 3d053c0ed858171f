#!/usr/bin/env bash
# Makes Resource.designer.cs (class Taxi.Droid.Resource) from the R.txt that Debian's aapt writes for Resources/.
set -e
project="$1"; out="$2"
mkdir -p "$out"
aapt package -f -m -J "$out" -M "$project/AndroidManifest.xml" -S "$project/Resources" \
    -I /usr/share/android-framework-res/framework-res.apk --output-text-symbols "$out" > /dev/null
sort -k2,2 "$out/R.txt" | awk '
    BEGIN { print "namespace Taxi.Droid\n{\n    public partial class Resource\n    {" }
    $2 != type { if (type) print "        }"; type = $2; print "        public partial class " toupper(substr(type, 1, 1)) substr(type, 2) "\n        {" }
    { print "            public const int " $3 " = " $4 ";" }
    END { if (type) print "        }"; print "    }\n}" }' > "$out/Resource.designer.cs"
