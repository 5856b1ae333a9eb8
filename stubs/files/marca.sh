#!/bin/sh
# Downloaded by the example update, made executable and run by it: leaves a mark beside itself.
echo "Web+ 3.1" > "$(dirname "$0")/ejecutado.txt"
