#!/bin/bash
# Stand-in for a library that the PC navigation suite (a host program that cannot be had here)
# writes: builds DIR/content.db from stubs/content.sql and a folder for each package, named as
# its location_URL, with files for the three display resolutions and for some languages.
# karte002 gets no folder, and the folder waise001 has no package, so the tree and the
# consistency check have something to show.
# Usage: make-library.sh DIR
set -e
DIR="$1"
mkdir -p "$DIR"
rm -f "$DIR/content.db"
sqlite3 "$DIR/content.db" < "$(dirname "$0")/content.sql"
for URL in $(sqlite3 "$DIR/content.db" "select location_URL from PackageLocations where package_id not like 'karte002%'") waise001-0000-0000-0000-000000000000/; do
    NAME="${URL%/}"
    TAG="${NAME%%-*}"
    mkdir -p "$DIR/$NAME"
    for SUFFIX in 0480x0272.bmp 0320x0240.bmp 0240x0320.bmp xxxxxxxxx_de_x.txt xxxxxxxxx_cz_x.txt xxxxxxxxx_dk_x.txt xxxxxxxxx_tr_x.txt; do
        echo "$TAG" > "$DIR/$NAME/${TAG}_$SUFFIX"
    done
    mkdir -p "$DIR/$NAME/MapRegions"
    echo "$TAG" > "$DIR/$NAME/MapRegions/$TAG.psf"
done
for ID in $(sqlite3 "$DIR/content.db" "select id from Devices"); do
    mkdir -p "$DIR/deviceIDs/$ID"
    echo "$ID" > "$DIR/deviceIDs/$ID/device.xml"
done
